/*
 * Lets a new user pick an organization from a dropdown and stores the list and the chosen index in
 * static properties that the role panel reads. With more than one organization a placeholder sits
 * at index 0, so dropdown values are shifted by one and the placeholder means no choice. Submit
 * opens the next panel only for a non-negative index.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static iDConsole.Core.Services.ADBAPI;
using iDConsole.Core.Models;
using iDConsole.Core.Services;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OrganizationPanel : MonoBehaviour
{
    public static List<Organization> organizations { get; protected set; } = new List<Organization>();
    public static int selectedOrg { get; protected set; } = -1;
    
    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI ErrorText = null;
    [SerializeField] protected Button SubmitButton = null;
    [SerializeField] protected DropDownNav OrgDrop = null;
    [SerializeField] protected GameObject NextPanel = null;

    private void Start() {
        OrganizationSetup(DepartmentToOrganizations());

        List<Selectable> els = new List<Selectable>
        {
            OrgDrop
        };
        EventSystemNavigation.SetElements(els, SubmitButton);
    }
    
    /// <summary>
    /// A null list keeps whatever organizations were stored before.
    /// </summary>
    private void OrganizationSetup(List<Organization> orgs = null) {
        if (orgs != null) {
            organizations = orgs;
        }

        SetupDropdown();
    }

    protected void SetupDropdown() {
        if (organizations.Count > 1) {
            OrgDrop.options.Add(new TMP_Dropdown.OptionData("Organization"));
        }
        foreach (Organization org in organizations)
        {
            OrgDrop.options.Add(new TMP_Dropdown.OptionData(org.Name));
        }
        OrgDrop.value = 0;
    }

    /// <summary>
    /// Maps a dropdown value to a list index. With three organizations the options are the
    /// placeholder plus three names: value 0 gives -1, and value 2 gives index 1. With one
    /// organization there is no placeholder, so value 0 maps straight to index 0.
    /// </summary>
    private int OrgDropTestSelection() {
        if (OrgDrop.value == 0 && organizations.Count > 1) {
            return -1;
        }
        if (organizations.Count <= 1) {
            return OrgDrop.value;
        }
        else {
            return OrgDrop.value - 1;
        }
    }

    public void Submit() {
        selectedOrg = OrgDropTestSelection();
        if (selectedOrg >= 0) {
            Singleton<iDManagerController>.Instance.ShowDialog(NextPanel);
        }
        else {
            StartCoroutine(UIExtensions.FlashError("You must select an Organization", ErrorText, PanelTitle));
        }
    }

    public void Back() {
        Singleton<iDManagerController>.Instance.GoToEmailPanel();
    }

}
