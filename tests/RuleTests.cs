/*
 * Checks the services under the launcher's screens: grouping departments into organizations, the
 * app update check, which server check guards online packs, bucket listing with prefix and
 * delimiter, and sign-in failures. Each test still calls Start first so the program's static state
 * is fresh, then calls the services directly and waits on their tasks or coroutines through
 * Harness.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iDConsole.Core.Models;
using iDConsole.Core.Services;
using Xunit;

// The rules and error paths that the jobs rest on.
public class RuleTests : Harness
{
    /// <summary>
    /// GetDepartments fills what DepartmentToOrganizations reads; North High comes first, with
    /// Administrator before Student.
    /// </summary>
    [Fact]
    public void DepartmentsGroupIntoOrganizationsWithTheirRolesInOrder()
    {
        Start();
        Await(ADBAPI.GetDepartments("new@northhigh.example", departments => { }, null));
        List<Organization> organizations = ADBAPI.DepartmentToOrganizations();
        Assert.Equal(new[] { "North High", "North High Sports" }, organizations.Select(o => o.Name));
        Assert.Equal(new[] { Role.Administrator, Role.Student }, organizations[0].Roles);
        Assert.Equal(new[] { Role.Student }, organizations[1].Roles);
    }

    /// <summary>
    /// Installed 1.0 against the bucket's 1.2 gives 1.2; installed 1.2 equals it and gives -1, so
    /// no update is offered.
    /// </summary>
    [Theory]
    [InlineData("1.0", 1.2)]
    [InlineData("1.2", -1)]
    public void CheckAppUpdateOffersOnlyANewerVersion(string installed, double expected)
    {
        Start();
        Directory.CreateDirectory(Path.Combine(Data, "Apps", "atlas"));
        File.WriteAllText(Path.Combine(Data, "Apps", "atlas", "version.txt"), installed);
        Assert.Equal(expected, Await(UpdateService.CheckAppUpdate("atlas")));
    }

    /// <summary>
    /// An individual user's packs go through product-license and a user with no organization
    /// through product-access; sam must never get a product-access check.
    /// </summary>
    [Fact]
    public void OnlinePacksAreCheckedByLicenceForIndividualsAndByAccessWithoutOrganization()
    {
        Start();
        Await(ADBAPI.ResetPassword("sam@home.example", message => { }, null));
        Run<HashSet<string>>(done => AWSInterface.GetOnlinePacks(new User { Email = "sam@home.example", Individual = true }, done));
        Run<HashSet<string>>(done => AWSInterface.GetOnlinePacks(new User { Email = "kim@home.example" }, done));
        Until(() => ServerPrinted("product-license refused: sam@home.example iD Forest")
            && ServerPrinted("product-access refused: kim@home.example ACA Ocean"), "the checks");
        Assert.False(ServerPrinted("product-access refused: sam@home.example"));
    }

    [Fact]
    public void ListBucketObjectsCutsThePrefixAndKeepsTheDelimiterWithAPrefixOnly()
    {
        Start();
        string[] all = List("", "");
        Assert.Contains("Apps/atlas/version.txt", all);
        Assert.Contains("iD/Forest/info.txt", all);
        // With no prefix, "/" as delimiter gives the same full keys as none.
        Assert.Equal(all, List("", "/"));
        // With a prefix, it is cut and only names directly under it come back; under "iD/" there
        // is only Forest/info.txt, one level deeper, so the list is empty.
        Assert.Equal(new[] { "atlas", "description.txt", "version.txt" }, List("Apps/atlas/", "/"));
        Assert.Empty(List("iD/", "/"));
    }

    private string[] List(string prefix, string delimiter) => Run<string[]>(done => AWSInterface.ListBucketObjects("velsalix-assets", done, prefix, delimiter));

    [Fact]
    public void SignInFailsForAnUnknownEmailAndAServerOutOfReach()
    {
        Start();
        List<ADBAPI.ADBAPIError> errors = new List<ADBAPI.ADBAPIError>();
        // onLogInFail is a static delegate, which Harness.Start clears before the next test. An
        // unknown address fails with the server reached, so connected stays true; the unreachable
        // address gives ConnectionFailed and connected false.
        IdentitiyServicer.onLogInFail += errors.Add;
        SecurityUserData user = new SecurityUserData();
        user.SetUN("nobody@northhigh.example");
        user.SetPW("password1");
        Await(IdentitiyServicer.Login(user, null));
        Assert.True(ADBAPI.connected);
        System.Environment.SetEnvironmentVariable("ADBAPI_URL", "http://127.0.0.1:9/");
        Await(IdentitiyServicer.Login(user, null));
        Assert.False(ADBAPI.connected);
        Assert.Equal(new[] { ADBAPI.ADBAPIError.UnknownEmail, ADBAPI.ADBAPIError.ConnectionFailed }, errors);
        UntilShown("Log In");
    }
}
