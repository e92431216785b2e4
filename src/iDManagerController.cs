/*
 * Acts as the app's central controller and dialog host. Start sets up FileIO and UpdateService,
 * subscribes to IdentitiyServicer's login events and starts authentication. Those events set the
 * static mode, and each write to mode raises onModeChanged so listeners such as the menu bar
 * refresh. Dialogs are instantiated from prefabs under one Dialog panel. Only the most recently
 * created dialog is tracked, and it is destroyed before the next one is shown.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


using iDConsole.Core.Services;

public class iDManagerController : Singleton<iDManagerController>
{
    public enum CurrentMode
    {
        Login,
        Apps,
        MyFiles,
        Tutorials,
        News
    }

    public delegate void ModeChanged(CurrentMode newMode);

    private static CurrentMode _mode;

    public static CurrentMode mode {
        get{
            return _mode;
        }
        // Listeners are notified on every write, even when the value is unchanged.
        set{
            _mode = value;

            if (onModeChanged != null)
            {
                onModeChanged(_mode);
            }

        }
    }

    public static ModeChanged onModeChanged;

    [SerializeField]
    protected GameObject ConfirmPrefab;
    [SerializeField]
    protected GameObject ContinuePrefab;
    [SerializeField]
    protected GameObject EmailPrefab;
    [SerializeField]
    protected GameObject PasswordPrefab;
    [SerializeField]
    private Transform Content;
    [SerializeField]
    private RectTransform Dialog;

    private Vector2 DialogSize;

    private GameObject currentDialogObject;
    private async void Start()
    {
        // Stores the panel's starting size so ResetDialogSize can restore it after SetDialogSize.
        DialogSize = Dialog.sizeDelta;

        if (FileIO.GetFirstRun())
        {
            FileIO.SetRunStartup(true);
        }

        FileIO.Initialize();

        UpdateService.Initialize();

        // Handlers are attached before AuthenticateUser is awaited, so its success or failure
        // event reaches them.
        IdentitiyServicer.onLoggedIn += OnLogIn;
        IdentitiyServicer.onLogInFail += OnLoginFail;
        IdentitiyServicer.onLoggedOut += OnLogOut;

        await IdentitiyServicer.AuthenticateUser();
    }

    protected void OnLogIn()
    {
         // Setting the mode first lets the menu bar show its tabs before the login dialog is
         // closed.
         mode = CurrentMode.Apps;
         CloseDialog();
    }

    protected void OnLoginFail(ADBAPI.ADBAPIError error)
    {
        mode = CurrentMode.Login;
        GoToEmailPanel();
    }

    protected void OnLogOut()
    {
         mode = CurrentMode.Login;
         // Local user data is cleared on logout before the email panel is shown again.
         FileIO.ClearUser();
         GoToEmailPanel();
    }

    protected void OnApplicationQuit()
    {
        FileIO.Deinitialize();
    }

    public void GoToEmailPanel()
    {
        ShowDialog(EmailPrefab);
    }

    public void GoToPasswordPanel()
    {
        ShowDialog(PasswordPrefab);
    }

    public void CreateConfirmDialog(string title, string bodyText, Action confirm, Action reject)
    {
        if (!Dialog.gameObject.activeSelf)
        {
            Dialog.gameObject.SetActive(true);
        }

        ShowDialog(ConfirmPrefab);

        // Expects the confirm prefab to carry a ConfirmDialog component.
        currentDialogObject.GetComponent<ConfirmDialog>().SetContent(title, bodyText, confirm, reject);
    }

    public void CreateContinueDialog(string title, string bodyText, Action confirm)
    {
        if (!Dialog.gameObject.activeSelf)
        {
            Dialog.gameObject.SetActive(true);
        }

        ShowDialog(ContinuePrefab);

        currentDialogObject.GetComponent<ContinueDialog>().SetContent(title, bodyText, confirm);
    }

    private void ClearDialog()
    {
        if (currentDialogObject)
        {
            Destroy(currentDialogObject);
        }
    }

    public void ShowDialog(GameObject dialog)
    {
        ClearDialog();

        // The dialog is parented under the panel, and its local position and scale are reset so it
        // sits centred at its natural size.
        currentDialogObject = Instantiate(dialog, Dialog);
        currentDialogObject.transform.localPosition = Vector3.zero;
        currentDialogObject.transform.localScale = Vector3.one;
        Dialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// Destroys the tracked dialog and hides the panel.
    /// </summary>
    public void CloseDialog()
    {
        ClearDialog();
        Dialog.gameObject.SetActive(false);
    }

    public void SetDialogSize(float width, float height)
    {
        Dialog.sizeDelta = new Vector2(width, height);
    }

    public void ResetDialogSize()
    {
        Dialog.sizeDelta = DialogSize;
    }
}
