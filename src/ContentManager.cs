/*
 * Swaps the content window's children when iDManagerController reports a mode change, and listens
 * for those changes only while enabled.
 */
using UnityEngine;
using iDConsole.Core.Services;

public class ContentManager : Singleton<ContentManager>
{
    /// <summary>
    /// Starts as News so the first Apps mode event always builds the Apps view.
    /// </summary>
    iDManagerController.CurrentMode lastMode = iDManagerController.CurrentMode.News;
    [SerializeField]
    private GameObject AppsPrefab;
    [SerializeField]
    private Transform ContentWindow;
    private GameObject CurrentContent;

    // Subscribed on each enable, as OnDisable removes it.
    void OnEnable()
    {
        iDManagerController.onModeChanged += ParseMode;
    }

    private void OnDisable()
    {
        iDManagerController.onModeChanged -= ParseMode;
    }

    private void OnDestroy()
    {
        iDManagerController.onModeChanged -= ParseMode;
    }

    private void ParseMode(iDManagerController.CurrentMode mode)
    {
        switch (mode)
        {
            case iDManagerController.CurrentMode.Apps:
                // Repeated Apps events keep the existing Apps instance instead of rebuilding it;
                // any other mode just empties the window.
                if (lastMode != iDManagerController.CurrentMode.Apps)
                {
                    NavigateToApps();
                }
                break;
            default:
                ClearContent();
                break;
        }
        lastMode = mode;
    }

    private void NavigateToApps()
    {
        ClearContent();
        CurrentContent = Instantiate(AppsPrefab, ContentWindow);
    }

    private void ClearContent()
    {
        foreach (Transform child in ContentWindow)
        {
            if (child != ContentWindow)
            {
                // Destroy is deferred to the end of the frame, so old children still count in
                // ContentWindow until then, including right after NavigateToApps adds the new one.
                Destroy(child.gameObject);
            }
        }
    }
}
