/*
 * Fills a two-button dialog with a title, body text and confirm and reject callbacks, then removes
 * those callbacks when the object is disabled or destroyed, so a reused dialog drops actions left
 * from an earlier SetContent call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ConfirmDialog : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI BodyText = null;
    [SerializeField] protected Button ConfirmButton = null; 
    [SerializeField] protected Button RejectButton = null;


    public virtual void SetContent(string title, string bodyText, Action confirm, Action reject) {
        PanelTitle.text = title;
        BodyText.text = bodyText;
        // confirm and reject must not be null, because taking Invoke from a null delegate throws
        // here.
        ConfirmButton.onClick.AddListener(confirm.Invoke);
        RejectButton.onClick.AddListener(reject.Invoke);
    }

    private void OnDisable() {
        ClearListeners();
    }

    private void OnDestroy() {
        ClearListeners();
    }

    private void ClearListeners() {
        if (ConfirmButton) {
            ConfirmButton.onClick.RemoveAllListeners();
        }  
        
        if (RejectButton) {
            RejectButton.onClick.RemoveAllListeners();
        }

    }

}
