/*
 * Menu row with a subtitle line; SetContent fills both texts and stores the action that runs when
 * the row triggers.
 */
using System;
using UnityEngine;
using TMPro;

public class InfoMenuItem : MenuItem
{
    [SerializeField]
    private TextMeshProUGUI subtitle;

    public void SetContent(string title, string subTitle, Action clickAction)
    {
        this.title.text = title;
        this.subtitle.text = subTitle;
        this.ClickAction = clickAction;
    }
}
