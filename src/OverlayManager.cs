/*
 * Singleton that owns the shared drop-down menu and loading overlay used across the UI. ShowDrop
 * opens the menu, optionally at a screen point, and HideDrop closes it and empties it.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class OverlayManager : Singleton<OverlayManager>
{
    [SerializeField]
    private DropMenu _menu;
    [SerializeField]
    private LoadingOverlay _loading;

    public DropMenu menu
    {
        get{
            return _menu;
        }
        protected set{
            _menu = value;
        }
    }

    public LoadingOverlay loading
    {
        get{
            return _loading;
        }
        protected set{
            _loading = value;
        }
    }

    public void ShowDrop()
    {
        if (!menu.gameObject.activeSelf)
        {
            menu.gameObject.SetActive(true);
        }
    }

    public void ShowDrop(Vector3 pos)
    {
        if (!menu.gameObject.activeSelf)
        {
            menu.gameObject.SetActive(true);
        }
        // Only x and y are taken from the target, and the menu keeps its own z.
        menu.transform.position = new Vector3(pos.x, pos.y, menu.transform.position.z);
    }

    public void HideDrop()
    {
        if (menu.gameObject.activeSelf)
        {
            menu.gameObject.SetActive(false);
        }
        // Items are cleared even if the menu was already hidden, so the next caller starts with an
        // empty list.
        menu.ClearItems();
    }
}
