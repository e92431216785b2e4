/*
 * Keeps the top menu bar in step with the application mode and builds the settings drop menu. It
 * subscribes to iDManagerController.onModeChanged for as long as it exists. On each mode change it
 * shows or hides the tab buttons and highlights the tab that matches the mode. ShowSettings fills
 * the shared overlay menu with the user's name and role, a run-on-startup toggle backed by FileIO,
 * and a log-out entry.
 */
using UnityEngine;
using UnityEngine.UI;

using iDConsole.Core.Services;

public class MenuBarManager : MonoBehaviour
{
    [SerializeField]
    protected TabButton appButton;
    [SerializeField]
    protected TabButton cloudButton;
    [SerializeField]
    protected TabButton tutorialsButton;
    [SerializeField]
    protected TabButton newsButton;
    [SerializeField]
    protected GameObject SettingsButton;
    [SerializeField]
    protected GameObject AlertButton;

    /// <summary>
    /// Prefabs passed to DropMenu.AddItem in place of its default item for the user-info and
    /// checkbox rows.
    /// </summary>
    [SerializeField]
    private GameObject infoPrefab;
    [SerializeField]
    private GameObject checkPrefab;

    /// <summary>
    /// When true, only the apps tab and settings are shown after login.
    /// </summary>
    [SerializeField] protected bool suppressSecondaries = true;

    private void Awake()
    {
        // The event is static, so it is unsubscribed in OnDestroy; otherwise it would keep calling
        // into this destroyed component.
        iDManagerController.onModeChanged += UpdateButtons;
    }

    private void OnDestroy()
    {
        iDManagerController.onModeChanged -= UpdateButtons;
    }

    private void UpdateButtons(iDManagerController.CurrentMode mode)
    {
        // Login hides every button and returns early, so no tab highlight is set while logged out.
        if (mode == iDManagerController.CurrentMode.Login)
        {
            cloudButton.Visisble(false);
            tutorialsButton.Visisble(false);
            newsButton.Visisble(false);
            appButton.Visisble(false);
            SettingsButton.SetActive(false);
            AlertButton.SetActive(false);
            return;
        }
        else
        {
            appButton.Visisble(true);
            SettingsButton.SetActive(true);

            // Don't display cloud, tutorials, news if suppressed
            if (suppressSecondaries)
            {
                cloudButton.Visisble(false);
                newsButton.Visisble(false);
                tutorialsButton.Visisble(false);
                AlertButton.SetActive(false);
            }
            else
            {
                cloudButton.Visisble(true);
                newsButton.Visisble(true);
                tutorialsButton.Visisble(true);
                AlertButton.SetActive(true);
            }
        }

        // Exactly one tab at most gets TabVisible(true), the one matching the mode; the others are
        // cleared.
        if (mode == iDManagerController.CurrentMode.Apps)
        {
            appButton.TabVisible(true);
        }
        else
        {
            appButton.TabVisible(false);
        }

        if (mode == iDManagerController.CurrentMode.MyFiles)
        {
            cloudButton.TabVisible(true);
        }
        else
        {
            cloudButton.TabVisible(false);
        }

        if (mode == iDManagerController.CurrentMode.Tutorials)
        {
            tutorialsButton.TabVisible(true);
        }
        else
        {
            tutorialsButton.TabVisible(false);
        }

        if (mode == iDManagerController.CurrentMode.News)
        {
            newsButton.TabVisible(true);
        }
        else
        {
            newsButton.TabVisible(false);
        }
    }

    public void ShowSettings()
    {
        OverlayManager.Instance.menu.ClearItems();
        // Width 140 here versus 100 in App's dropdown; the menu is cleared and resized each time
        // it opens.
        OverlayManager.Instance.menu.SetWidth(140);

        GameObject userInfo = OverlayManager.Instance.menu.AddItem(IdentitiyServicer.user.DisplayName, null, infoPrefab);
        InfoMenuItem infoMenuItem = userInfo.GetComponent<InfoMenuItem>();

        // AddItem may return an object without the expected component, and that row is then left
        // as added.
        if (infoMenuItem)
        {
            infoMenuItem.SetContent(IdentitiyServicer.user.DisplayName, ADBAPI.ConvertRoleString(IdentitiyServicer.user.role), null);
        }

        GameObject go = OverlayManager.Instance.menu.AddItem("Run on Startup", null, checkPrefab);
        var toggle = go.GetComponent<ToggleMenuItem>();

        if (toggle)
        {
            toggle.SetContent("Run on Startup", FileIO.GetRunStartup(), async () =>
            {
                // The new value is read from the toggle's isChecked state when the callback runs.
                // The 500 ms delay keeps the menu open briefly before it is hidden.
                FileIO.SetRunStartup(toggle.isChecked);
                await System.Threading.Tasks.Task.Delay(500);
                OverlayManager.Instance.HideDrop();
            });
        }

        OverlayManager.Instance.menu.AddItem("Log Out", Logout_Click);
        OverlayManager.Instance.ShowDrop(SettingsButton.transform.position);
    }

    private void Account_Click()
    {
        OverlayManager.Instance.HideDrop();
        ADBAPI.OpenGenericWebpage("http://beldenex.com/main/accountOverview.php");
    }

    private void Dashboard_Click()
    {
        OverlayManager.Instance.HideDrop();
        ADBAPI.OpenGenericWebpage("http://beldenex.com/garbedex/index.php");
    }

    /// <summary>
    /// The menu is hidden only after logout completes.
    /// </summary>
    private async void Logout_Click()
    {
        await IdentitiyServicer.AttemptLogout();
        OverlayManager.Instance.HideDrop();
    }
}
