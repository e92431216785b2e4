/*
 * Animates a checkbox between two looks instead of only showing or hiding the checkmark. Awake
 * records the inspector-set colours and checkmark position as the unchecked look. Each assignment
 * to isChecked notifies listeners and then starts a coroutine that swaps the label text and blends
 * position and colours toward the checked or unchecked look over several frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AnimatedCheckbox : Checkbox
{
    [SerializeField]
    private Image Background;
    [SerializeField]
    private Image Foreground;
    [SerializeField]
    private TextMeshProUGUI Label;
    [SerializeField]
    private string enabledLabel = "On";
    [SerializeField]
    private string disabledLabel = "Off";

    [SerializeField]
    private Color EndBackground;
    [SerializeField]
    private Color EndForeground;
    [SerializeField]
    private Color EndCheckColor;
    [SerializeField]
    private Vector3 EndCheckPos;
    /// <summary>
    /// Taken from the Checkmark image in Awake, so setting isChecked before Awake has run leaves
    /// this unset for the animation.
    /// </summary>
    private RectTransform CheckRect;

    private Vector3 StartCheckPos;
    private Color StartBackground;
    private Color StartForeground;
    private Color StartCheckColor;

    /// <summary>
    /// Unlike the base setter, this never hides the Checkmark object; the checked state shows only
    /// through position, colours and label.
    /// </summary>
    override public bool isChecked { 
        get { return base.isChecked; }
        set {
            _checked = value;
            onChecked?.Invoke(_checked);
            StartCoroutine(TriggerAnimation(isChecked, 0.1f));
        }
    }

    public void Awake()
    {
        CheckRect = Checkmark.GetComponent<RectTransform>();
        StartCheckPos = CheckRect.anchoredPosition;
        StartBackground = Background.color;
        StartForeground = Foreground.color;
        StartCheckColor = Checkmark.color;
    }

    private IEnumerator TriggerAnimation(bool finalState, float speed = 0.1f)
    {
        Label.text = finalState ? enabledLabel : disabledLabel;
        Vector3 pos = finalState ? EndCheckPos : StartCheckPos;
        Color background = finalState ? EndBackground : StartBackground;
        Color foreground = finalState ? EndForeground : StartForeground;
        Color checkColor = finalState ? EndCheckColor : StartCheckColor;
        // Blending starts from the current values, not the recorded start look, so a toggle in the
        // middle of an animation continues from wherever the previous one left off.
        var CheckPos = CheckRect.anchoredPosition;
        var Bg = Background.color;
        var Fg = Foreground.color;
        var Ck = Checkmark.color;


        float percentInc = speed;
        int cycleCount = 0;   
        // Each frame moves a fixed share closer. With speed 0.1 the percent runs 0.1, 0.2 and so
        // on up to 1, which is about ten frames, so the duration follows frame rate rather than
        // time.
        while ((percentInc * cycleCount) < 1)
        {
            float percent = percentInc * ++cycleCount;

            //Lerp positions
            CheckRect.anchoredPosition = new Vector3(
                Mathf.Lerp(CheckPos.x, pos.x, percent),
                Mathf.Lerp(CheckPos.y, pos.y, percent),
                Mathf.Lerp(0f, pos.z, percent)
                );

            //Lerp colors
            Background.color = new Color(
                Mathf.Lerp(Bg.r, background.r, percent),
                Mathf.Lerp(Bg.g, background.g, percent),
                Mathf.Lerp(Bg.b, background.b, percent),
                Mathf.Lerp(Bg.a, background.a, percent)
                );
            Foreground.color = new Color(
                Mathf.Lerp(Fg.r, foreground.r, percent),
                Mathf.Lerp(Fg.g, foreground.g, percent),
                Mathf.Lerp(Fg.b, foreground.b, percent),
                Mathf.Lerp(Fg.a, foreground.a, percent)
                );
            Checkmark.color = new Color(
                Mathf.Lerp(Ck.r, checkColor.r, percent),
                Mathf.Lerp(Ck.g, checkColor.g, percent),
                Mathf.Lerp(Ck.b, checkColor.b, percent),
                Mathf.Lerp(Ck.a, checkColor.a, percent)
                );
            yield return null;
        }
    }
}
