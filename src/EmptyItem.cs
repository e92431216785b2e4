/*
 * Holds one serialized text label and lets callers replace its text through SetText.
 */
using UnityEngine;
using TMPro;

public class EmptyItem : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI TextBox;

    public void SetText(string t)
    {
        TextBox.text = t;
    }
}
