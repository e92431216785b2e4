using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class DropDownNav : TMP_Dropdown
{
    private int itemPerPage = 0;
    private float itemHeight = 0;

    protected override void Start()
    {
        base.Start();
        Transform template = transform.Find("Template");
        // This relies on the Template hierarchy: the first great-grandchild is taken as one item
        // row to measure its height.
        itemHeight = template.GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>().rect.height;
        // The number of whole rows the template shows. For example, 300 / 60 gives 5.
        itemPerPage = (int)(template.GetComponent<RectTransform>().rect.height / itemHeight);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        if(transform.Find("Dropdown List") && options.Count > itemPerPage)
        {
            // Scrolls the opened list so the selected item sits near the top, where 1 is the top.
            // A list that fits on one page has nothing to scroll.
            // For example, 20 options, value 5 and 5 per page give (20-5-5)/(20-5), about 0.67.
            transform.Find("Dropdown List").GetComponent<ScrollRect>().verticalNormalizedPosition = (options.Count - value - itemPerPage) * itemHeight / ((options.Count - itemPerPage) * itemHeight);
            Canvas.ForceUpdateCanvases();
        }
    }

    public void DynamicSet(int value)
    {
        this.value = value;
        RefreshShownValue();
    }
}
