/*
 * Every call goes through Post, which sends the body as JSON to the base URL plus the call name.
 * Post reports problems once through the failure callback and returns null in that case, so
 * success runs only on a 2xx answer. Send passes the answer's "message" text to success.
 * GetDepartments keeps the last department list, which DepartmentToOrganizations groups by
 * organization. Each call updates the static connected flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using iDConsole.Core.Helpers;
using iDConsole.Core.Models;

namespace iDConsole.Core.Services
{
    // Client of the account web API at ADBAPI_URL: JSON posts, errors as {"error":"<ADBAPIError>"}.
    public static class ADBAPI
    {
        public enum ADBAPIError
        {
            PrexistingEmail,
            UnconfirmedEmail,
            UnknownEmail,
            IncorrectPassword,
            Refused,
            ConnectionFailed,
            NoSavedUser
        }

        public class Department
        {
            public string Organization;
            public Role Role;
        }

        /// <summary>
        /// False after a send fails. True as soon as any response arrives, even one with an error
        /// status.
        /// </summary>
        public static bool connected;

        private static HttpClient client = new HttpClient();
        private static List<Department> departments = new List<Department>();

        // The answer's JSON, or null after failure got the error.
        private static async Task<JObject> Post(string call, object body, Action<ADBAPIError> failure)
        {
            HttpResponseMessage response;
            try
            {
                // Trailing slashes on the base are trimmed, so a base with or without a final '/'
                // plus "login" gives exactly one '/' before "login". An unset variable throws
                // inside this try and is reported as ConnectionFailed.
                string url = Environment.GetEnvironmentVariable("ADBAPI_URL").TrimEnd('/') + "/" + call;
                response = await client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            }
            catch
            {
                connected = false;
                failure?.Invoke(ADBAPIError.ConnectionFailed);
                return null;
            }
            connected = true;
            // The body is parsed before the status is checked, so an error answer must be JSON
            // whose "error" names an ADBAPIError member, such as {"error":"UnknownEmail"}.
            JObject json = JObject.Parse(await response.Content.ReadAsStringAsync());
            if (!response.IsSuccessStatusCode)
            {
                failure?.Invoke(Enum.Parse<ADBAPIError>((string)json["error"]));
                return null;
            }
            return json;
        }

        private static async Task Send(string call, object body, Action<string> success, Action<ADBAPIError> failure)
        {
            JObject json = await Post(call, body, failure);
            if (json != null)
                success((string)json["message"]);
        }

        public static async Task GetDepartments(string email, Action<List<Department>> success, Action<ADBAPIError> failure)
        {
            JObject json = await Post("departments", new { email }, failure);
            if (json != null)
            {
                // Replaces the cached list only on success; a failed call leaves the previous
                // departments in place.
                departments = json["departments"].ToObject<List<Department>>();
                success(departments);
            }
        }

        // The departments last fetched, grouped by organization in the order first seen.
        public static List<Organization> DepartmentToOrganizations() => departments.GroupBy(d => d.Organization)
            .Select(g => new Organization { Name = g.Key, Roles = g.Select(d => d.Role).ToList() }).ToList();

        public static async Task SignIn(SecurityUserData data, Action<User> success, Action<ADBAPIError> failure)
        {
            // The credentials leave their SecureStrings as plain strings only to build the request
            // body.
            var body = new { email = DataUtilities.ConvertToUnsecureString(data.un), password = DataUtilities.ConvertToUnsecureString(data.pw) };
            JObject json = await Post("login", body, failure);
            if (json != null)
                success(json.ToObject<User>());
        }

        public static Task GetProductLicense(string email, string product, Action<string> success, Action<ADBAPIError> failure) => Send("product-license", new { email, product }, success, failure);

        public static Task GetProductAccess(string email, string product, Action<string> success, Action<ADBAPIError> failure) => Send("product-access", new { email, product }, success, failure);

        public static Task ResetPassword(string email, Action<string> success, Action<ADBAPIError> failure) => Send("reset-password", new { email }, success, failure);

        public static Task RequestConfirmationEmail(string email, Action<string> success, Action<ADBAPIError> failure) => Send("confirmation-email", new { email }, success, failure);

        /// <summary>
        /// NoSavedUser, and any value not listed, falls to the last arm.
        /// </summary>
        public static string ConvertErrorCodeString(ADBAPIError error) => error switch
        {
            ADBAPIError.PrexistingEmail => "E-mail already registered",
            ADBAPIError.UnconfirmedEmail => "E-mail not confirmed",
            ADBAPIError.UnknownEmail => "Unknown E-mail",
            ADBAPIError.IncorrectPassword => "Incorrect Password",
            ADBAPIError.Refused => "Access refused",
            ADBAPIError.ConnectionFailed => "Unable to reach the server",
            _ => "No saved user"
        };

        // "DepartmentAdministrator" reads "Department Administrator".
        public static string ConvertRoleString(Role role) => Regex.Replace(role.ToString(), "(?<=[a-z])(?=[A-Z])", " ");

        public static void OpenGenericWebpage(string url) => Application.OpenURL(url);
    }
}
