/*
 * Builds the app list under CurrentStack from UpdateService.AppStatus, showing either installed
 * entries (value true) or available ones (value false), as chosen by two tabs. Start loads the
 * saved auto-update setting into a switch, runs an update when it is on, fills the list and
 * subscribes to onUpdatedApps so the list rebuilds after updates. OnDestroy removes that
 * subscription. Each rebuild clears the stack first and adds a placeholder with a message when
 * nothing matches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using iDConsole.Core.Services;

public class Apps : MonoBehaviour
{
    /// <summary>
    /// Text colour for the selected tab label; UnlitColor below is for the other one.
    /// </summary>
    Color LitColor = new Color(19f / 255f, 166f / 255f, 251f / 255f, 1f);
    Color UnlitColor = new Color(118f / 255f, 118f / 255f, 118f / 255f, 1f);
    private bool showingInstalled = true;
    private int sliderIndex = 0;
    [SerializeField]
    private GameObject AppPrefab;
    [SerializeField]
    private GameObject EmptyPrefab;
    [SerializeField]
    private Sprite Icon;
    [SerializeField]
    private TabButton AvailableTab;
    [SerializeField]
    private TabButton InstalledTab;
    [SerializeField]
    private Transform CurrentStack;
    [SerializeField]
    private TextMeshProUGUI AvailableText;
    [SerializeField]
    private TextMeshProUGUI InstalledText;
    [SerializeField]
    private Checkbox AppUpdateSwitch;

    private void Start()
    {
        // The switch is set before SetAutoUpdate is subscribed, so loading the saved value does
        // not write it straight back.
        AppUpdateSwitch.isChecked = FileIO.GetUpdate();
        AppUpdateSwitch.onChecked += SetAutoUpdate;
        if (AppUpdateSwitch.isChecked)
        {
            UpdateService.AutoUpdate();
        }
        PopulateApps();
        UpdateService.onUpdatedApps += PopulateApps;
        MoveIndicator(InstalledTab, InstalledText);
    }

    private void OnDestroy()
    {
        UpdateService.onUpdatedApps -= PopulateApps;
    }

    private void PopulateApps(bool justInstalled = false)
    {
        // An install event always switches to the installed view, which rebuilds through the false
        // branch.
        if (justInstalled)
        {
            ShowInstalledApps();
        } else
        {
            ClearStack(CurrentStack);
            foreach (var kvp in UpdateService.AppStatus)
            {
                // For example, with showingInstalled false only entries whose status is false are
                // listed.
                if (kvp.Value == showingInstalled)
                {
                    App app = Instantiate(AppPrefab, CurrentStack).GetComponent<App>();
                if (app)
                    {
                        app.CreateApp(kvp.Key, kvp.Key, UpdateService.GetAppDescription(kvp.Key), kvp.Value);
                    }
                }
            }
            if (CurrentStack.childCount == 0)
            {
                EmptyItem item = Instantiate(EmptyPrefab, CurrentStack).GetComponent<EmptyItem>();
                if (item)
                {
                    if (showingInstalled)
                    {
                        item.SetText("You do not have any Garbedex applications installed. Please click on Available Apps to install an application.");
                    } else
                    {
                        item.SetText("You have installed all available Garbedex applications. Please click on Installed Apps to open your applications.");
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Called by the switch on each change, storing the new state through FileIO.
    /// </summary>
    private void SetAutoUpdate(bool state)
    {
        FileIO.SetUpdate(state);
    }

    public void ShowAvailableApps()
    {
        showingInstalled = false;
        PopulateApps();
        MoveIndicator(AvailableTab, AvailableText);
    }

    public void ShowInstalledApps()
    {
        showingInstalled = true;
        PopulateApps();
        MoveIndicator(InstalledTab, InstalledText);
    }

    private void MoveIndicator(TabButton tab, TextMeshProUGUI text)
    {
        // Whichever tab is not the one passed in gets faded out and greyed; the given tab then
        // fades in and turns LitColor.
        if (AvailableTab != tab)
        {
            AvailableTab.TabVisible(false, false);
            AvailableText.color = UnlitColor;
        }
        else if (InstalledTab != tab)
        {
            InstalledTab.TabVisible(false, false);
            InstalledText.color = UnlitColor;
        }
        tab.TabVisible(true, false);
        text.color = LitColor;
    }

    private void ClearStack(Transform Stack)
    {
        foreach (Transform child in Stack.Cast<Transform>().ToList())
        {
            if (child != Stack)
            {
                // DestroyImmediate is used so childCount drops right away for the empty check in
                // PopulateApps; the loop runs over a copy, as the live list shrinks with each one.
                DestroyImmediate(child.gameObject);
            }
        }
    }
}
