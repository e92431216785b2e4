/*
 * Gives Tab-key focus cycling and Return-key submit over a list set through the static
 * SetElements. Every instance shares this state, because the list, index and button are all
 * static.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class EventSystemNavigation : Singleton<EventSystemNavigation>
{
    private EventSystem system;
    private static List<Selectable> UIElements = new List<Selectable>();
    private static int index = 0;
    private static Button SubmitButton;

    private void Start()
    {
        system = EventSystem.current;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (index < 0 || index > UIElements.Count)
            {
                index = 0;
            }
            if (UIElements.Count > 0)
            {
                // Syncs index with whatever is selected now, so a mouse click changes where Tab
                // continues from. For example, with three elements and the third selected, index 2
                // becomes 3 and wraps to 0.
                CheckCurrentSelection();
                index++;
                if(index >= UIElements.Count)
                {
                    index = 0;
                }
                // An inactive target is not selected, but index has still advanced, so the next
                // Tab press moves past it.
                if (UIElements[index].gameObject.activeSelf)
                {
                    UIElements[index].Select();
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Return) && SubmitButton && SubmitButton.gameObject.activeSelf)
        {
            SubmitButton.onClick?.Invoke();
        }
    }

    public static void SetElements(List<Selectable> elements, Button submit)
    {
        UIElements.Clear();
        SubmitButton = null;
        foreach(Selectable s in elements)
        {
            UIElements.Add(s);
        }
        SubmitButton = submit;
        
        index = 0;
    }

    private static void CheckCurrentSelection()
    {
        for(int i =0; i < UIElements.Count; i++)
        {
            if (UIElements[i].gameObject == EventSystem.current.currentSelectedGameObject)
            {
                index = i;
            }
        }
    }
}
