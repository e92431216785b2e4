/*
 * First step of sign-in and registration: it reads an e-mail address, checks it against the
 * account service and moves on. The address stays in a static property, so the password,
 * forgot-password and later panels can read it. In sign-in mode a PrexistingEmail error counts as
 * success and leads to the password panel. In register mode a successful department lookup leads
 * to the organization dialog. Submit blocks overlapping checks with a flag that ConfirmClicked
 * clears when it finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using iDConsole.Core.Services;
using iDConsole.Core.Models;
using static iDConsole.Core.Services.ADBAPI;
using iDConsole.Core.Helpers;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Threading.Tasks;

public class EmailPanel : MonoBehaviour
{
    public bool signInMode { get; protected set; } = true;
    protected string error = "";
    public static string email { get; protected set; } = "";

    private bool testingEmail;

    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI ErrorText = null;
    [SerializeField] protected TextMeshProUGUI SwitchText = null;
    [SerializeField] protected Button SubmitButton = null;
    [SerializeField] protected TMP_InputField emailInput = null;
    [SerializeField] protected GameObject orgPanel = null;


    private void Start() {
        // A stored user that has not been disposed takes priority. Otherwise the field falls back
        // to the address last typed in this session.
        if (IdentitiyServicer.secureUser != null && !IdentitiyServicer.secureUser.disposed) {
            emailInput.text = DataUtilities.ConvertToUnsecureString(IdentitiyServicer.secureUser.un);
        }
        else {
            emailInput.text = email;
        }
        List<Selectable> els = new List<Selectable>
        {
            emailInput
        };
        EventSystemNavigation.SetElements(els, SubmitButton);
        emailInput.Select();
    }

    public void Submit() {
        if (!testingEmail) {
            testingEmail = true;
            ConfirmClicked();
        }
    }

    public void Switch() {
        signInMode = !signInMode;
        // The switch label names the other mode, so while signing in it offers "Sign Up".
        SwitchText.text = signInMode ? "Sign Up" : "Sign In";
        PanelTitle.text = signInMode ? "Log In" : "Register Account";
    }

    protected async Task ConfirmClicked() {
        email = emailInput.text;
        if (await CheckEmail()) {           
            //go to next panel
            if (signInMode) {
                 Singleton<iDManagerController>.Instance.GoToPasswordPanel();
            }
            else {
                Singleton<iDManagerController>.Instance.ShowDialog(orgPanel);
            }
        }
        else {
            StartCoroutine(UIExtensions.FlashError(error, ErrorText, PanelTitle));
        }
        // The flag is cleared on both paths, so after a failed check the user can submit again.
        testingEmail = false;
    }

    protected async Task<bool> CheckEmail() {
        bool output = false;

        if (email.Length > 5) {
            await ADBAPI.GetDepartments(email, department => {
                if (signInMode) {
                    error = "Incorrect E-mail";
                }
                else {
                    output = true;
                }

            }, dbError => {
                if (dbError == ADBAPIError.PrexistingEmail && signInMode) {
                    output = true;
                }
                else {
                    error = ConvertErrorCodeString(dbError);
                }
            });
        }
        else {
            error = "You must enter a valid e-mail";
        }
        // The result stays false unless a callback sets it, and error then holds the message that
        // ConfirmClicked flashes.
        return output;
    }
}
