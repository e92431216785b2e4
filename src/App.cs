/*
 * Drives one entry in the app list. CreateApp fills the labels and icon and wires the main button
 * to launch or install, depending on the installed flag. Dropdown fills the shared overlay menu
 * with the actions that fit that state. Each action first hides the drop menu, then goes through
 * confirm or continue dialogs owned by iDManagerController, and finally launches through FileIO or
 * installs, updates or uninstalls through UpdateService. The ID stored by CreateApp is the key
 * passed to every service call, so CreateApp has to run before any action.
 */
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using iDConsole.Core.Services;

public class App : MonoBehaviour
{
    /// <summary>
    /// Shown as the app icon; it is hidden while an install or update is running.
    /// </summary>
    [SerializeField]
    private Image Logo;
    /// <summary>
    /// Progress indicator that takes the logo's place once UpdateInstallProduct starts.
    /// </summary>
    [SerializeField]
    private Image InProgress;

    /// <summary>
    /// Fallback sprite used when CreateApp gets no icon.
    /// </summary>
    [SerializeField]
    private Sprite TempIcon;

    [SerializeField]
    private TextMeshProUGUI Title;
    [SerializeField]
    private TextMeshProUGUI Description;
    [SerializeField]
    private TextMeshProUGUI ButtonTitle;
    [SerializeField]
    private Button TriggerButton;
    [SerializeField]
    private Button OptionButton;

    public string ID { get; protected set; }
    public bool Installed { get; protected set; }

    public void CreateApp(string id, string title, string description, bool installed, Sprite icon = null)
    {
        ID = id;
        Title.text = title;
        Description.text = description;
        Installed = installed;
        // A null icon falls back to TempIcon, so the logo image always gets a sprite.
        Logo.sprite = (icon != null) ? icon : TempIcon;

        // The label and listener are picked from the installed state at creation time, and
        // AddListener appends to any listeners already on the button.
        if (Installed)
        {
            ButtonTitle.text = "OPEN";
            TriggerButton.onClick.AddListener(RunProduct);
        }
        else
        {
            ButtonTitle.text = "INSTALL";
            TriggerButton.onClick.AddListener(CheckDownload);
        }
    }

    /// <summary>
    /// Rebuilds the shared drop menu from scratch at width 100, so items from another caller never
    /// leak in. It then opens the menu at the option button.
    /// </summary>
    public void Dropdown()
    {
        OverlayManager.Instance.menu.ClearItems();
        OverlayManager.Instance.menu.SetWidth(100);

        if (Installed)
        {
            OverlayManager.Instance.menu.AddItem("Open", RunProduct);
            OverlayManager.Instance.menu.AddItem("Update", CheckUpdate);
            OverlayManager.Instance.menu.AddItem("Uninstall", UninstallProduct);
        }
        else
        {
            OverlayManager.Instance.menu.AddItem("Install", CheckDownload);
            OverlayManager.Instance.menu.AddItem("More Info", GetInfo);
        }

        OverlayManager.Instance.ShowDrop(OptionButton.transform.position);
    }

    /// <summary>
    /// A result of -1 from CheckAppUpdate is treated as no pending update, the same value
    /// CheckUpdate reports as up to date, so the program starts at once. Any other value asks the
    /// user to update, and the program is not started on that path.
    /// </summary>
    public async void RunProduct()
    {
        OverlayManager.Instance.HideDrop();
        if (await UpdateService.CheckAppUpdate(ID) == -1d)
        {
            StartProgram();
        }
        else
        {
            iDManagerController.Instance.CreateConfirmDialog("Update " + Title.text, Title.text + " requires an update, would you like to continue?",
                async () =>
                {
                    await UpdateInstallProduct();
                    iDManagerController.Instance.CloseDialog();
                },
                iDManagerController.Instance.CloseDialog);
        }
    }

    /// <summary>
    /// Asks for confirmation before installing; cancelling just closes the dialog.
    /// </summary>
    public void CheckDownload()
    {
        OverlayManager.Instance.HideDrop();
        iDManagerController.Instance.CreateConfirmDialog("Install " + Title.text, "You are about to Install " + Title.text + ", would you like to continue?",
            () =>
            {
                // The discarded task runs synchronously up to its first await. The progress
                // indicator is therefore already showing and the update already started when the
                // confirm dialog closes, and the completion dialog appears later from the task's
                // continuation.
                _ = UpdateInstallProduct();
                iDManagerController.Instance.CloseDialog();
            },
            iDManagerController.Instance.CloseDialog);
    }

    public void GetInfo()
    {
        OverlayManager.Instance.HideDrop();
        Debug.Log("Getting info for : " + Title.text);
    }

    /// <summary>
    /// Uses the same -1 rule as RunProduct: up to date gives a continue dialog, and anything else
    /// offers the update behind a confirm dialog.
    /// </summary>
    public async void CheckUpdate()
    {
        OverlayManager.Instance.HideDrop();
        if (await UpdateService.CheckAppUpdate(ID) == -1d)
        {
            iDManagerController.Instance.CreateContinueDialog("Check for Updates", Title.text + " is up to date", iDManagerController.Instance.CloseDialog);
        }
        else
        {
            iDManagerController.Instance.CreateConfirmDialog("Update " + Title.text, "You are about to Update " + Title.text + ", would you like to continue?",
                () =>
                {
                    _ = UpdateInstallProduct();
                    iDManagerController.Instance.CloseDialog();
                },
                iDManagerController.Instance.CloseDialog);
        }
    }

    /// <summary>
    /// Confirms before removing local data; the actual removal happens in ConfirmUninstall.
    /// </summary>
    public void UninstallProduct()
    {
        OverlayManager.Instance.HideDrop();
        iDManagerController.Instance.CreateConfirmDialog("Uninstall " + Title.text, "You are about to Uninstall " + Title.text + ", this will remove all local data, any cloud data will not be affected. would you like to continue?",
            () =>
            {
                // The confirm dialog is closed first so that ConfirmUninstall can open its result
                // dialog on a fresh panel.
                iDManagerController.Instance.CloseDialog();
                ConfirmUninstall();
            },
            iDManagerController.Instance.CloseDialog);
    }

    /// <summary>
    /// Uninstalls without asking, then reports success or failure from UninstallSoftware's boolean
    /// result in a continue dialog.
    /// </summary>
    public void ConfirmUninstall()
    {
        if (UpdateService.UninstallSoftware(ID))
        {
            iDManagerController.Instance.CreateContinueDialog(Title.text + " Uninstalled", Title.text + " has successfully been uninstalled. To reinstall, please visit the Available Apps tab.", iDManagerController.Instance.CloseDialog);
        }
        else
        {
            iDManagerController.Instance.CreateContinueDialog("Uninstalled Failed", Title.text + " was unable to be uninstalled. Please check if the program is in use and try again.", iDManagerController.Instance.CloseDialog);
        }
    }

    private void StartProgram()
    {
        FileIO.RunApp(ID);
    }

    /// <summary>
    /// Swaps the logo for the progress indicator, runs UpdateService.Update for this ID, and then
    /// shows an up-to-date dialog. With waitForFinish false, the update is started without being
    /// awaited and the dialog appears immediately. Every caller here uses the default of true.
    /// </summary>
    private async Task UpdateInstallProduct(bool waitForFinish = true)
    {
        Logo.gameObject.SetActive(false);
        InProgress.gameObject.SetActive(true);
        if (waitForFinish)
        {
            await UpdateService.Update(ID, true);
        }
        else
        {
            _ = UpdateService.Update(ID, true);
        }
        iDManagerController.Instance.CreateContinueDialog(Title.text + " Up to Date", Title.text + " is up to date with the latest published version.", iDManagerController.Instance.CloseDialog);
    }
}
