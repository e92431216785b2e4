/*
 * Second sign-in step: takes the password for the address stored by the e-mail panel, logs in, and
 * applies the remember-me choice. Login failures arrive through the IdentitiyServicer.onLogInFail
 * event, which FlashError handles while this panel exists. An unconfirmed e-mail opens a dialog
 * offering to resend the confirmation, and any other error is flashed as text. Submit uses a flag
 * to block a second login attempt until TestLogin finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static iDConsole.Core.Services.ADBAPI;
using iDConsole.Core.Services;
using iDConsole.Core.Models;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using iDConsole.Core.Helpers;
using System;
using System.Threading.Tasks;

public class PasswordPanel : MonoBehaviour
{
    protected bool showingPassword;

    private bool testingLogin;

    [SerializeField] protected Checkbox RememberMe = null;
    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI ErrorText = null;
    [SerializeField] protected Button SubmitButton = null;
    [SerializeField] protected TMP_InputField passInput = null;
    [SerializeField] protected GameObject ForgotPrefab =  null;

    private void Start() {
        // The checkbox starts from the stored remember flag, and later toggles are written back
        // through ToggleRemember.
        RememberMe.isChecked = FileIO.GetRemember();
        // Subscribed here and removed in OnDestroy, so a destroyed panel's handler is not left on
        // the static event.
        IdentitiyServicer.onLogInFail += FlashError;
        RememberMe.onChecked += ToggleRemember;
        List<Selectable> els = new List<Selectable>
        {
            passInput
        };
        EventSystemNavigation.SetElements(els, SubmitButton);
        passInput.Select();
    }

    private void OnDestroy() {
        IdentitiyServicer.onLogInFail -= FlashError;
    }

    public void Submit() {
        if (!testingLogin) {
            testingLogin = true;
            TestLogin();
        }       
    }

    public void Back() {
        Singleton<iDManagerController>.Instance.GoToEmailPanel();
    }

    public void ForgotPassword() {
        Singleton<iDManagerController>.Instance.ShowDialog(ForgotPrefab);
    }

    public void ToggleShowPass() {
        showingPassword = !showingPassword;
        if (showingPassword) {
            passInput.inputType = TMP_InputField.InputType.Standard;
        }
        else {
            passInput.inputType = TMP_InputField.InputType.Password;
        }
    }

    protected void ToggleRemember(bool state) {
        FileIO.SetRemember(state);
    }

    protected async Task<bool> TestLogin() {
        bool output = false;
        // Each attempt puts a fresh credentials object on the shared IdentitiyServicer.secureUser,
        // replacing any earlier one.
        IdentitiyServicer.secureUser = new SecurityUserData();
        IdentitiyServicer.secureUser.SetUN(EmailPanel.email);
        IdentitiyServicer.secureUser.SetPW(passInput.text);
        await IdentitiyServicer.Login(IdentitiyServicer.secureUser, () => {
                // The stored flag is read here, not the checkbox, and ToggleRemember keeps the two
                // in step. When remembering, the user is saved and then disposed; otherwise any
                // saved user is cleared.
                if (FileIO.GetRemember()) {
                    FileIO.SaveUser(IdentitiyServicer.secureUser);
                    IdentitiyServicer.secureUser.Dispose();
                }
                else {
                    FileIO.ClearUser();
                }
                output = true;
            }
        );
        // Cleared whether or not login succeeded, so a failure leaves Submit usable again.
        testingLogin = false;
        return output;
    }

    protected void FlashError(ADBAPIError error) {
        // Both outcome dialogs after a resend, and the reject option, return to the e-mail panel.
        if (error == ADBAPIError.UnconfirmedEmail) {
            Singleton<iDManagerController>.Instance.CreateConfirmDialog(
                "Unconfirmed E-mail",
                "You need to confirm your account, would like us to send another confirmation e-mail?",
                async () => {
                    await ADBAPI.RequestConfirmationEmail(EmailPanel.email,
                        success => Singleton<iDManagerController>.Instance.CreateContinueDialog(
                            "Confirmation Sent",
                            "Please check your e-mail to confirm your account",
                            Singleton<iDManagerController>.Instance.GoToEmailPanel
                        ),
                        failure => Singleton<iDManagerController>.Instance.CreateContinueDialog(
                                "Confirmation Failed", 
                                "We are unable to send a confirmation at this time, please contact techsupport@support.example", 
                                Singleton<iDManagerController>.Instance.GoToEmailPanel
                            )
                    );
                },
                Singleton<iDManagerController>.Instance.GoToEmailPanel);
        }
        else {
            StartCoroutine(UIExtensions.FlashError(ConvertErrorCodeString(error), ErrorText, PanelTitle));
        }
    }
}
