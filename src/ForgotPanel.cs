/*
 * Sends a password-reset link for an e-mail address, with the field prefilled from the e-mail
 * panel. A short address flashes an error without calling the service. On success a continue
 * dialog returns the user to the password panel. On failure the service's error code is shown as
 * text.
 */
using UnityEngine;
using TMPro;
using static iDConsole.Core.Services.ADBAPI;
using iDConsole.Core.Services;
using UnityEngine.UI;

public class ForgotPanel : MonoBehaviour
{


    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI ErrorText = null;
    [SerializeField] protected Button SubmitButton = null;
    [SerializeField] protected TMP_InputField emailInput = null;

    private void Start() {
        emailInput.text = EmailPanel.email;
    }

    public void Submit() {
        // Uses the same five-character minimum as the e-mail panel, so both screens reject the
        // same short inputs.
        if (emailInput.text.Length > 5) {
            SendResetPassword();
        }
        else {
            StartCoroutine(UIExtensions.FlashError("Please enter a valid E-mail", ErrorText, PanelTitle));
        }
    }


    private async void SendResetPassword() {
        await ADBAPI.ResetPassword(emailInput.text,
            success => Singleton<iDManagerController>.Instance.CreateContinueDialog("Reset Password Link Sent", 
                                                                    "A link to reset your password has been sent to your e-mail", 
                                                                    Singleton<iDManagerController>.Instance.GoToPasswordPanel),
            failure => StartCoroutine(UIExtensions.FlashError(ConvertErrorCodeString(failure), ErrorText, PanelTitle))
        );
    }

    public void Back() {
        Singleton<iDManagerController>.Instance.GoToPasswordPanel();
    }
}
