/*
 * Lets a new user choose a role within the organization picked on the previous panel and stores it
 * in a static property that defaults to Student. Administrator and sales roles are filtered out.
 * The dropdown uses the same placeholder offset as the organization panel, with a placeholder at
 * index 0 only when more than one role remains.
 */
using iDConsole.Core.Helpers;
using iDConsole.Core.Models;
using iDConsole.Core.Services;
using System;
using UnityEngine;
using static iDConsole.Core.Services.ADBAPI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class RolePanel : MonoBehaviour
{

    public static Role role { get; protected set; } = Role.Student;
    protected Organization org;
    protected List<Role> roles;

    [SerializeField] protected TextMeshProUGUI PanelTitle = null;
    [SerializeField] protected TextMeshProUGUI ErrorText = null;
    [SerializeField] protected Button SubmitButton = null;
    [SerializeField] protected DropDownNav RoleDrop = null;
    [SerializeField] protected GameObject NextPanel = null;
    [SerializeField] protected GameObject PreviousPanel = null;

    private void Start() {
        SetupDropdown();
        List<Selectable> els = new List<Selectable>
        {
            RoleDrop
        };
        EventSystemNavigation.SetElements(els, SubmitButton);
    }

    protected void SetupDropdown() {
        // Relies on OrganizationPanel.selectedOrg being a valid index, since that panel only moves
        // on when it is non-negative.
        org = OrganizationPanel.organizations[OrganizationPanel.selectedOrg];
        roles = org.Roles.FindAll(role => role != Role.DepartmentAdministrator && 
                role != Role.Administrator && 
                role != Role.LorrolioAdmin && 
                role != Role.LorrolioSales);
        if (roles.Count > 1) {
            RoleDrop.options.Add(new TMP_Dropdown.OptionData("Role"));
        }
        foreach (Role role in roles)
        {
            RoleDrop.options.Add(new TMP_Dropdown.OptionData(ADBAPI.ConvertRoleString(role)));
        }
        RoleDrop.value = 0;
    }

    /// <summary>
    /// With roles [A, B] the options are placeholder, A, B: value 2 gives index 1, so B is chosen.
    /// Value 0 gives -1, and Submit flashes an error.
    /// </summary>
    private int RoleDropTestSelection() {
        if (RoleDrop.value == 0 && roles.Count > 1) {
            return -1;
        }
        if (roles.Count <= 1) {
            return RoleDrop.value;
        }
        else {
            return RoleDrop.value - 1;
        }
    }


    public void Submit() {
        int sel = RoleDropTestSelection();
        if (sel >= 0) {
            role = roles[sel];
            Singleton<iDManagerController>.Instance.ShowDialog(NextPanel);
        }
        else {
            StartCoroutine(UIExtensions.FlashError("You must select a Role", ErrorText, PanelTitle));
        }
    }

    public void Back() {
        Singleton<iDManagerController>.Instance.ShowDialog(PreviousPanel);
    }
}
