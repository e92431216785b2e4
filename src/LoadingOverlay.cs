/*
 * Overlay whose raycast blocker stays on while content is present. AddContent reparents an object
 * into the container and enables the blocker, ClearContent destroys all children and disables it,
 * and SetContent replaces everything with one object.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingOverlay : MonoBehaviour
{
    [SerializeField]
    private Transform ContentContainer;
    [SerializeField]
    private Image RaycastBlocker;

    public void ClearContent()
    {
        foreach(Transform t in ContentContainer)
        {
            Destroy(t.gameObject);
        }
        RaycastBlocker.enabled = false;
    }

    public void AddContent(Transform obj)
    {
        if(RaycastBlocker.enabled == false)
        {
            RaycastBlocker.enabled = true;
        }
        obj.SetParent(ContentContainer);
    }

    public void SetContent(Transform obj)
    {
        ClearContent();
        AddContent(obj);
    }
}
