/*
 * Runs each user-facing flow of the launcher end to end: a test starts the program through
 * Harness, acts with text commands such as type, click, select, key and wait, and checks the
 * screen dump, the Unity log, the account server's output or files under the test's folders.
 * Several tests start the program more than once to check what lasts between runs, such as
 * remembered sign-in, installed apps and the autostart entry. Files in the bucket copy or the data
 * folder are edited between steps to bring about updates and failures.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using iDConsole.Core.Models;
using iDConsole.Core.Services;
using Xunit;

// One test a job of JOBS.md, through the scene the start program builds.
public class JobTests : Harness
{
    /// <summary>
    /// The first Start creates settings.json and the autostart entry; the second finds
    /// settings.json in place, so with run-on-startup switched off the entry is not made again.
    /// </summary>
    [Fact]
    public void StartUpTurnsRunOnStartupOnOnlyAtFirstRun()
    {
        Start();
        Assert.True(File.Exists(Autostart));
        Assert.True(File.Exists(Path.Combine(Data, "settings.json")));
        UntilShown("Log In");
        FileIO.SetRunStartup(false);
        Start();
        Assert.False(File.Exists(Autostart));
    }

    /// <summary>
    /// An unknown address and one refused as invalid each give their own message; a real sign-in
    /// then reaches the apps list, where the menu bar gains Settings.
    /// </summary>
    [Fact]
    public void SignInFlashesErrorsThenShowsTheApps()
    {
        Start();
        Do("type Email nobody@northhigh.example", "click Submit");
        UntilShown("Incorrect E-mail");
        Do("type Email a@b.c", "click Submit");
        UntilShown("You must enter a valid e-mail");
        SignIn();
        UntilShown("Installed Apps");
        Assert.Contains("Settings [button]", Show());
    }

    /// <summary>
    /// Without Remember Me a restart lands on Log In again; with it, the next start goes straight
    /// to the apps list with no sign-in step.
    /// </summary>
    [Fact]
    public void RememberMe()
    {
        Start();
        SignIn();
        UntilShown("Installed Apps");
        Start();
        Do("wait 1");
        Assert.Contains("Log In", Show());
        SignIn(remember: true);
        UntilShown("Installed Apps");
        Start();
        UntilShown("Installed Apps");
    }

    /// <summary>
    /// Back on the password page returns to the e-mail step so SignIn can start over; a wrong
    /// password leaves the login screen, and the log must hold no "Coroutine couldn't be started"
    /// line, which Unity writes when StartCoroutine is called on an inactive object.
    /// </summary>
    [Fact]
    public void WrongPassword()
    {
        Start();
        Do("type Email ada@northhigh.example", "click Submit");
        UntilShown("Enter Password");
        Do("click Back");
        SignIn(password: "wrong");
        Do("wait 1");
        Assert.Contains("Log In", Show());
        Assert.DoesNotContain("Installed Apps", Show());
        Assert.False(Logged("Coroutine couldn't be started"));
    }

    /// <summary>
    /// Answering Yes to the unconfirmed-address dialog makes the server print a mail line for ben.
    /// </summary>
    [Fact]
    public void UnconfirmedAccount()
    {
        Start();
        SignIn("ben@northhigh.example", "password2");
        UntilShown("Unconfirmed E-mail");
        Do("click Yes");
        UntilShown("Confirmation Sent");
        Assert.True(ServerPrinted("mail to ben@northhigh.example"));
    }

    /// <summary>
    /// From the password page, Forgot opens the reset form; "a@b" is refused, a full address gets
    /// the link-sent notice, and OK leads back to the password page.
    /// </summary>
    [Fact]
    public void ForgotPassword()
    {
        Start();
        Do("type Email ada@northhigh.example", "click Submit");
        UntilShown("Enter Password");
        Do("click Forgot", "type Email a@b", "click Submit");
        UntilShown("Please enter a valid E-mail");
        Do("type Email ada@northhigh.example", "click Submit");
        UntilShown("Reset Password Link Sent");
        Do("click OK");
        UntilShown("Enter Password");
    }

    /// <summary>
    /// Submitting with no organization is refused; option 2 shows as "North High Sports"; Back from
    /// the role step returns to the organization step, where the choice is made again.
    /// </summary>
    [Fact]
    public void SignUpRecordsTheRolePicked()
    {
        Start();
        Do("click Switch", "type Email new@northhigh.example", "click Submit");
        UntilShown("Select Organization");
        Do("click Submit");
        UntilShown("You must select an Organization");
        Do("select Organization 2");
        Assert.Contains("\"North High Sports\"", Show());
        Do("select Organization 1", "click Submit");
        UntilShown("Select Role");
        Do("click Back");
        UntilShown("Select Organization");
        Do("select Organization 1", "click Submit");
        UntilShown("Select Role");
        DropDownNav roles = Find("iDManager/Content/Dialog/Role(Clone)/Role").GetComponent<DropDownNav>();
        // The index of "Student" is looked up by text, so the test holds whatever order the role
        // options come in; the chosen role lands in the static RolePanel.role.
        Do("select Role " + roles.options.FindIndex(o => o.text == "Student"), "click Submit");
        UntilShown("Log In");
        Assert.Equal(Role.Student, RolePanel.role);
    }

    [Fact]
    public void AppsList()
    {
        Start();
        // The lists still fill after ContentManager is disabled and enabled again.
        Find("ContentManager").SetActive(false);
        Find("ContentManager").SetActive(true);
        SignIn();
        UntilShown("You do not have any");
        Do("click Available");
        UntilShown("\"botany\"");
        Assert.Contains("\"atlas\"", Show());
        Do("click Installed");
        Assert.DoesNotContain("\"botany\"", Show());
        // A folder under Data/Apps is enough for an app to count as installed at the next start,
        // so with both present Available says all are installed.
        Directory.CreateDirectory(Path.Combine(Data, "Apps", "atlas"));
        Directory.CreateDirectory(Path.Combine(Data, "Apps", "botany"));
        Start();
        SignIn();
        UntilShown("\"botany\"");
        Do("click Available");
        UntilShown("You have installed all");
    }

    /// <summary>
    /// Installing places the program at Apps/atlas/atlas in the data folder and keeps atlas on
    /// screen.
    /// </summary>
    [Fact]
    public void InstallMovesTheAppToInstalled()
    {
        Install();
        Assert.True(File.Exists(Path.Combine(Data, "Apps", "atlas", "atlas")));
        Assert.Contains("\"atlas\"", Show());
    }

    /// <summary>
    /// The installed atlas runs as 1.2; raising the bucket's version.txt to 1.5 makes the next OPEN
    /// offer an update instead of running it.
    /// </summary>
    [Fact]
    public void OpenRunsTheProgramOrOffersTheUpdate()
    {
        Install();
        Do("click OPEN");
        Until(() => Logged("atlas 1.2 is running"), "the program's line");
        File.WriteAllText(Path.Combine(Bucket, "Apps", "atlas", "version.txt"), "1.5");
        Do("click OPEN");
        UntilShown("Update atlas");
    }

    /// <summary>
    /// Update in the option menu reports up to date while the bucket holds 1.2, OK removes that
    /// notice, and once the bucket says 1.5 the update is offered.
    /// </summary>
    [Fact]
    public void CheckForUpdates()
    {
        Install();
        Do("click Option", "click Update");
        UntilShown("atlas is up to date");
        Do("click OK");
        Assert.DoesNotContain("is up to date", Show());
        File.WriteAllText(Path.Combine(Bucket, "Apps", "atlas", "version.txt"), "1.5");
        Do("click Option", "click Update");
        UntilShown("You are about to Update atlas");
    }

    [Fact]
    public void Uninstall()
    {
        Install();
        string folder = Path.Combine(Data, "Apps", "atlas");
        Do("click Option", "click Uninstall", "click Yes");
        UntilShown("atlas Uninstalled");
        Assert.False(Directory.Exists(folder));
        Do("click OK", "click Available");
        UntilShown("\"INSTALL\"");
        Do("click INSTALL", "click Yes");
        UntilShown("atlas Up to Date");
        // After a reinstall the app folder is replaced by an empty file of the same path, so the
        // next uninstall fails and says so.
        Directory.Delete(folder, true);
        File.WriteAllText(folder, "");
        Do("click Option", "click Uninstall", "click Yes");
        UntilShown("Uninstalled Failed");
    }

    /// <summary>
    /// More Info on an available app logs the name of the app it gets info for.
    /// </summary>
    [Fact]
    public void MoreInfo()
    {
        ShowAvailable();
        Do("click Option", "click More Info");
        Assert.True(Logged("Getting info for : atlas"));
    }

    /// <summary>
    /// Remember Me lets the restarted program sign in by itself; with AutoUpdate on and the local
    /// version.txt set back to 0.1, that start brings atlas back to the bucket's 1.2 with no click.
    /// </summary>
    [Fact]
    public void AutoUpdate()
    {
        Install(remember: true);
        Do("click AutoUpdate");
        string version = Path.Combine(Data, "Apps", "atlas", "version.txt");
        File.WriteAllText(version, "0.1");
        Start();
        UntilShown("AutoUpdate [toggle on]");
        Until(() => File.ReadAllText(version) == "1.2", "the update");
    }

    /// <summary>
    /// Settings shows the account's name and role; Run on Startup has been on since the first
    /// start, so one click removes the autostart entry, and Log Out deletes user.dat.
    /// </summary>
    [Fact]
    public void SettingsMenu()
    {
        Start();
        SignIn(remember: true);
        UntilShown("Installed Apps");
        Do("click Settings");
        Assert.Contains("\"Ada Byron\"", Show());
        Assert.Contains("Subtitle: \"Student\"", Show());
        Do("click Run on Startup");
        Assert.False(File.Exists(Autostart));
        Do("wait 1", "click Settings", "click Log Out");
        UntilShown("Log In");
        Assert.False(File.Exists(Path.Combine(Data, "user.dat")));
    }

    /// <summary>
    /// Settings is hidden before sign-in, Apps is active after it, and Log Out hides Settings
    /// again.
    /// </summary>
    [Fact]
    public void MenuBar()
    {
        Start();
        Assert.DoesNotContain("Settings [button]", Show());
        SignIn();
        UntilShown("Settings [button]");
        Assert.True(Find("MenuBar/Apps").activeSelf);
        Do("click Settings", "click Log Out");
        UntilShown("Log In");
        Assert.False(Find("MenuBar/Settings").activeSelf);
    }

    /// <summary>
    /// Two Switch clicks go to sign-up and back; Tab then selects the Email field and Return
    /// submits it as Submit would.
    /// </summary>
    [Fact]
    public void Keyboard()
    {
        Start();
        Do("click Switch", "click Switch", "key Tab");
        Assert.Equal("Email", EventSystem.current.currentSelectedGameObject.name);
        Do("type Email ada@northhigh.example", "key Return");
        UntilShown("Enter Password");
    }

    /// <summary>
    /// With ShowPassword on the field shows "secret" in plain text; off again, it is masked as six
    /// asterisks, one per letter.
    /// </summary>
    [Fact]
    public void ShowPassword()
    {
        Start();
        Do("type Email ada@northhigh.example", "click Submit");
        UntilShown("Enter Password");
        Do("type Password secret", "click ShowPassword");
        Assert.Contains("Password [input]: \"secret\"", Show());
        Do("click ShowPassword");
        Assert.Contains("\"******\" (password)", Show());
    }

    /// <summary>
    /// After the dot click the second slide shows with its dot white and the first dot grey at 0.5;
    /// after 15 more seconds the show has moved to the third slide by itself.
    /// </summary>
    [Fact]
    public void Slideshow()
    {
        Start();
        Do("click Dot(Clone)");
        UntilShown("Install your apps in one click");
        // Dots are the ImageSlider children whose names start with "Dot", in child order.
        Image[] dots = Find("ImageSlider").transform.Cast<Transform>().Where(t => t.gameObject.name.StartsWith("Dot")).Select(t => t.GetComponent<Image>()).ToArray();
        Assert.Equal(new Color(1, 1, 1), dots[1].color);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), dots[0].color);
        Do("wait 15");
        UntilShown("Keep your apps up to date");
        Assert.Equal(new Color(1, 1, 1), dots[2].color);
    }

    /// <summary>
    /// Opening the list with option 1 chosen leaves its scroll position at 0, not the default 1.
    /// </summary>
    [Fact]
    public void DropdownList()
    {
        Start();
        Do("click Switch", "type Email new@northhigh.example", "click Submit");
        UntilShown("Select Organization");
        GameObject drop = Find("iDManager/Content/Dialog/Organization(Clone)/Organization");
        Do("select Organization 1", "click Organization");
        Assert.Equal(0f, drop.transform.Find("Dropdown List").GetComponent<ScrollRect>().verticalNormalizedPosition);
        // DynamicSet changes the shown option with no click. Hide destroys the open list at once,
        // so the next click clones a new one instead of OnPointerClick returning early on the old
        // list.
        drop.GetComponent<DropDownNav>().DynamicSet(2);
        Assert.Contains("[dropdown] \"North High Sports\"", Show());
        drop.GetComponent<DropDownNav>().Hide();
        // With option 2 removed, choosing 0 still gives a scroll position between 0 and 1.
        drop.GetComponent<DropDownNav>().options.RemoveAt(2);
        Do("select Organization 0", "click Organization");
        Assert.InRange(drop.transform.Find("Dropdown List").GetComponent<ScrollRect>().verticalNormalizedPosition, 0f, 1f);
    }

    /// <summary>
    /// The repository's version file lets the check clear; a file naming 9.0.0 makes the next start
    /// begin updating, and a path with no file makes it log an error. Each Start reruns the check
    /// because Harness.Start resets SelfPatchingApp.
    /// </summary>
    [Fact]
    public void SelfUpdateCheck()
    {
        Start();
        Until(() => !Show().Contains("Checking for updates"), "the overlay to clear");
        string info = Path.Combine(Dir, "VersionInfo.xml");
        File.WriteAllText(info, "<VersionInfo><Version>9.0.0</Version></VersionInfo>");
        System.Environment.SetEnvironmentVariable("VERSION_INFO_URL", info);
        Start();
        UntilShown("Updating to version 9.0.0");
        System.Environment.SetEnvironmentVariable("VERSION_INFO_URL", Path.Combine(Dir, "missing.xml"));
        Start();
        Until(() => Logged("ERROR: "), "the failure");
    }

    [Fact]
    public void OnlinePacks()
    {
        Start();
        User user = new User { Email = "ada@northhigh.example", Organization = "North High" };
        System.Environment.SetEnvironmentVariable("ADBAPI_URL", "http://127.0.0.1:9/");
        Await(ADBAPI.ResetPassword(user.Email, null, error => { }));
        Assert.Null(Run<HashSet<string>>(done => AWSInterface.GetOnlinePacks(user, done)));
        System.Environment.SetEnvironmentVariable("ADBAPI_URL", ServerUrl);
        Await(ADBAPI.ResetPassword(user.Email, message => { }, null));
        Assert.Empty(Run<HashSet<string>>(done => AWSInterface.GetOnlinePacks(user, done)));
        Until(() => ServerPrinted("product-access refused: ada@northhigh.example iD Ocean"), "the checks");
    }

    /// <summary>
    /// Listing under "Apps/" returns keys with that prefix cut. Fetched bytes match the bucket
    /// file, but with the last argument true the copy saved under Data/copy differs from them,
    /// while the string fetch saves its text unchanged. A key that doesn't exist yields a one-byte
    /// array and an "Exception thrown" log line.
    /// </summary>
    [Fact]
    public void BucketCalls()
    {
        Start();
        string[] keys = Run<string[]>(done => AWSInterface.ListBucketObjects("velsalix-assets", done, "Apps/"));
        Assert.Contains("atlas/version.txt", keys);
        byte[] program = File.ReadAllBytes(Path.Combine(Bucket, "Apps", "atlas", "atlas"));
        Assert.Equal(program, Run<byte[]>(done => AWSInterface.GetItemBytes("velsalix-assets", "Apps/atlas/atlas", done, "copy/atlas", true)));
        Assert.NotEqual(program, File.ReadAllBytes(Path.Combine(Data, "copy", "atlas")));
        Assert.Equal("1.2", Run<string>(done => AWSInterface.GetItemString("velsalix-assets", "Apps/atlas/version.txt", done, "copy/version.txt")));
        Assert.Equal("1.2", File.ReadAllText(Path.Combine(Data, "copy", "version.txt")));
        Assert.Single(Run<byte[]>(done => AWSInterface.GetItemBytes("velsalix-assets", "Apps/none", done)));
        Assert.True(Logged("Exception thrown"));
    }

    /// <summary>
    /// No runs the confirm dialog's second callback and OK the continue dialog's only one;
    /// SetDialogSize makes the sizeDelta 300 by 200, and ResetDialogSize puts back the size from
    /// before.
    /// </summary>
    [Fact]
    public void Dialogs()
    {
        Start();
        iDManagerController controller = iDManagerController.Instance;
        string answer = "";
        controller.CreateConfirmDialog("Delete?", "All of it", () => answer = "yes", () => answer = "no");
        Assert.Contains("\"All of it\"", Show());
        Do("click No");
        Assert.Equal("no", answer);
        controller.CreateContinueDialog("Done", "Carry on", () => answer = "ok");
        Do("click OK");
        Assert.Equal("ok", answer);
        RectTransform dialog = (RectTransform)Find("iDManager/Content/Dialog").transform;
        Vector2 size = dialog.sizeDelta;
        controller.SetDialogSize(300, 200);
        Assert.Equal(new Vector2(300, 200), dialog.sizeDelta);
        controller.ResetDialogSize();
        Assert.Equal(size, dialog.sizeDelta);
    }

    /// <summary>
    /// Choosing a menu item closes and empties the drop menu within the same Do call, before the
    /// action's dialog is waited for.
    /// </summary>
    [Fact]
    public void DropMenuItemsRunAndClose()
    {
        ShowAvailable();
        Do("click Option");
        Assert.Contains("\"More Info\"", Show());
        Do("click Install");
        Assert.False(Find("OverlayManager/DropMenu").activeSelf);
        Assert.Equal(0, Find("OverlayManager/DropMenu").transform.childCount);
        UntilShown("You are about to Install atlas");
    }
}
