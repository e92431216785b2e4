/*
 * Coroutine helpers that fade UI alpha by one fixed step per frame, plus FlashError, which chains
 * those fades to swap a text block for an error message and back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class UIExtensions
{
    private static readonly float standardAnimationTime = 1f;
    private static readonly float standardframeStep = 0.1f;

    public static IEnumerator FadeImage(this Image element, float endA, float seconds = -1, bool recursive = false, float step = -1)
    {
        if (element != null)
        {
            List<Image> childImages = new List<Image>();
            if (recursive == true)
            {
                // Only direct children with an Image are gathered, once, before fading starts;
                // they copy the parent's alpha each frame.
                foreach (Transform childTransform in element.transform)
                {
                    Image target = childTransform.GetComponent<Image>();
                    if (target)
                    {
                        childImages.Add(target);
                    }
                }
            }

            // Passing -1 selects the defaults of 1 second and step 0.1.
            float animTime = seconds == -1 ? standardAnimationTime : seconds;
            float frameStep = step == -1 ? standardframeStep : step;

            // When alpha already equals endA, no frames are yielded.
            if(element.color.a != endA)
            {
                // The per-frame change is the whole distance divided by animTime, times frameStep,
                // so the fade takes about animTime / frameStep frames regardless of real time. For
                // example, alpha 0 to 1 with 0.5 seconds and step 0.1 gives 0.2 a frame, which is
                // five frames.
                float increment = (endA - element.color.a) / animTime * frameStep;
                float alpha = element.color.a;
                while ((increment > 0) ? alpha < endA : alpha > endA)
                {
                    alpha += increment;
                    element.color = new Color(element.color.r, element.color.g, element.color.b, alpha);
                    if(recursive == true)
                    {
                        foreach (Image childImage in childImages)
                        {
                            childImage.color = new Color(childImage.color.r, childImage.color.g, childImage.color.b, element.color.a);
                        }
                    }
                    yield return null;
                }
            }
        }
    }

    public static IEnumerator FadeText(this TextMeshProUGUI element, float endA, float seconds = -1, float step = -1)
    {
        if (element != null)
        {
            float animTime = seconds == -1 ? standardAnimationTime : seconds;
            float frameStep = step == -1 ? standardframeStep : step;

            if (element.color.a != endA)
            {
                float increment = (endA - element.color.a) / animTime * frameStep;
                float alpha = element.color.a;
                while ((increment > 0) ? alpha < endA : alpha > endA)
                {
                    alpha += increment;
                    element.color = new Color(element.color.r, element.color.g, element.color.b, alpha);
                    yield return null;
                }

            }
        }
    }

    public static IEnumerator FlashError(string error, TextMeshProUGUI errorBlock, TextMeshProUGUI toHideBlock = null, float showDuration = 3)
    {
        errorBlock.text = error;
        // A null toHideBlock is allowed: FadeText checks its element and yields nothing.
        IEnumerator hide = toHideBlock.FadeText(0, 0.5f);
        IEnumerator show = errorBlock.FadeText(1, 0.5f);
        // Yielding an enumerator inside a Unity coroutine runs it to completion first, so each
        // fade finishes before the next one starts.
        yield return hide;
        yield return show;
        yield return new WaitForSeconds(showDuration);
        hide = errorBlock.FadeText(0, 0.5f);
        show = toHideBlock.FadeText(1, 0.5f);
        yield return hide;
        yield return show;
    }
}
