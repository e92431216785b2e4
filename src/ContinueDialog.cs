/*
 * One-button form of the confirm dialog: SetContent sets the title and body and attaches one
 * callback, which is removed again on disable or destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ContinueDialog : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI BodyText = null;
    [SerializeField] protected Button ConfirmButton = null;


    public virtual void SetContent(string title, string bodyText, Action confirm) {
        PanelTitle.text = title;
        BodyText.text = bodyText;
        // A null confirm throws here, because Invoke is taken from the delegate.
        ConfirmButton.onClick.AddListener(confirm.Invoke);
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
    }
}
