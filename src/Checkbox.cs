/*
 * Holds a checked flag whose setter shows or hides the Checkmark image and then calls onChecked
 * with the new state; Toggle flips it. Listeners are cleared on disable and destroy, so
 * subscribers must add themselves again after a re-enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class Checkbox : MonoBehaviour
{
    #region Listners
    public delegate void OnChecked(bool state);
    public OnChecked onChecked;
    #endregion

    [SerializeField]
    protected Image Checkmark;

    protected bool _checked;
    virtual public bool isChecked { 
        get { return _checked; }
        set {
            _checked = value;
            Checkmark.gameObject.SetActive(_checked);
            onChecked?.Invoke(_checked);
        } 
    }

    public void Toggle()
    {
        isChecked = !isChecked;
    }

    private void OnDisable()
    {
        ClearListeners();
    }

    private void OnDestroy()
    {
        ClearListeners();
    }

    private void ClearListeners()
    {
        onChecked = null;
    }
}
