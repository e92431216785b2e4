/*
 * Fades the Tab image in or out over half a second, or with zero seconds when snap is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabButton : MonoBehaviour
{
    [SerializeField]
    protected Image Tab;

    public void Visisble(bool show = true)
    {
        this.gameObject.SetActive(show);
    }

    public void TabVisible(bool show = true, bool snap = false)
    {
        // StartCoroutine needs an active object, so hidden tabs skip the fade.
        if (this.gameObject.activeSelf)
        {
            StartCoroutine(Tab.FadeImage(show ? 1 : 0, snap ? 0 : 0.5f));
        }
    }
}
