/*
 * Menu row driven by a checkbox. ButtonTrigger toggles the box, and the box's onChecked event runs
 * the stored action, so row clicks and box clicks both go through the box.
 */
using System;
using UnityEngine;
using TMPro;

public class ToggleMenuItem : MenuItem
{
    [SerializeField]
    private Checkbox checkbox;

    public bool isChecked { get { return checkbox.isChecked; } }

    public void SetContent(string title, bool state, Action clickAction)
    {
        this.title.text = title;
        // Setting the state before subscribing keeps the initial value from running the action.
        this.checkbox.isChecked = state;
        this.ClickAction = clickAction;
        checkbox.onChecked += ClickedBox;
    }

    public override void ButtonTrigger() {
        checkbox.Toggle();
    }

    public void ClickedBox(bool state) {
        base.ButtonTrigger();
    }
}
