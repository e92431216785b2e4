/*
 * Holds menu item instances as children of this object. AddItem instantiates the given prefab, or
 * itemPrefab when none is given, and fills it with SetContent. ClearItems first copies the child
 * list, then destroys only children that carry a MenuItem. SetWidth changes the width and keeps
 * the height.
 */
using System;
using System.Linq;
using UnityEngine;

public class DropMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;

    public void ClearItems()
    {
        foreach (Transform child in transform.Cast<Transform>().ToList())
        {
            if (child.GetComponent<MenuItem>())
            {
                DestroyImmediate(child.gameObject);
            }
        }
    }

    public void SetWidth(float width)
    {
        RectTransform rect = GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
    }

    public GameObject AddItem(string title, Action action, GameObject prefab = null)
    {
        GameObject item = Instantiate(prefab != null ? prefab : itemPrefab, transform);
        item.GetComponent<MenuItem>().SetContent(title, action);
        return item;
    }
}
