/*
 * Base menu row: SetContent sets the title and stores an action, ButtonTrigger runs that action if
 * one is set, and destruction removes the button's runtime listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class MenuItem : MonoBehaviour
{
    [SerializeField]
    protected Button btn;
    [SerializeField]
    protected TextMeshProUGUI title;
    protected Action ClickAction;

    public void SetContent(string title, Action clickAction)
    {
        this.title.text = title;
        this.ClickAction = clickAction;
    }

    public virtual void ButtonTrigger()
    {
        ClickAction?.Invoke();
    }

    public void OnDestroy()
    {
        btn.onClick.RemoveAllListeners();
    }
}
