/*
 * Data types of the account service. An organization groups the roles a user holds in it, and User
 * is filled from the sign-in response. SecurityUserData keeps the e-mail and password in
 * SecureStrings. Set clears the string before appending each character, so calling SetUN or SetPW
 * again replaces the value. Dispose releases both strings and sets disposed.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace iDConsole.Core.Models
{
    public enum Role
    {
        Student,
        DepartmentAdministrator,
        Administrator,
        LorrolioAdmin,
        LorrolioSales
    }

    public class Organization
    {
        public string Name;
        public List<Role> Roles = new List<Role>();
    }

    // The account the sign-in call returns.
    public class User
    {
        public string Email;
        public string DisplayName;
        public Role role;
        public string Organization;
        public bool Individual;

        public bool IsIndividual() => Individual;

        public bool HasOrganization() => !string.IsNullOrEmpty(Organization);
    }

    public class SecurityUserData : IDisposable
    {
        public readonly SecureString un = new SecureString();
        public readonly SecureString pw = new SecureString();
        public bool disposed { get; private set; }

        public void SetUN(string value) => Set(un, value);

        public void SetPW(string value) => Set(pw, value);

        private static void Set(SecureString s, string value)
        {
            s.Clear();
            foreach (char c in value)
            {
                s.AppendChar(c);
            }
        }

        public void Dispose()
        {
            un.Dispose();
            pw.Dispose();
            disposed = true;
        }
    }
}
