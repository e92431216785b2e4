/*
 * Shows a slideshow of sprites with optional captions and a row of clickable dot indicators. Start
 * builds one dot per slide, Update advances the slide on a timer, and clicking a dot jumps
 * straight to its slide. All three paths go through ChangeSlide, which recolours the dots and runs
 * a fade-out, swap, fade-in coroutine. Starting a new transition stops any transition already
 * running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ImageSlider : MonoBehaviour
{
    [SerializeField]
    private Image SliderImage;
    [SerializeField]
    private TextMeshProUGUI SliderTitle;

    /// <summary>
    /// Slides and SlideText are matched by index; SlideText may be shorter than Slides.
    /// </summary>
    [SerializeField]
    private List<Sprite> Slides = new List<Sprite>();
    [SerializeField]
    private List<string> SlideText = new List<string>();

    [SerializeField, Tooltip("Distance between Ellipse Icons")]
    private float EllipsePadding = 20;
    [SerializeField, Tooltip("Time In Seconds Between Auto-Changing Slides")]
    private float AutoChangeTime = 15;
    [SerializeField]
    private RectTransform StartEllipse;
    [SerializeField]
    private GameObject EllipsePrefab;
    [SerializeField]
    private Color UnlitColor;
    [SerializeField]
    private Color LitColor;
    private List<Image> Ellipses = new List<Image>();
    /// <summary>
    /// -1 means no slide has been shown yet, so ChangeSlide has no previous dot to unlight.
    /// </summary>
    private int CurrentIndex = -1;

    private float LastChangeTime;

    void Start()
    {
        // With one slide or none, no dots are built and the template dot is destroyed. Update's
        // count check then keeps ChangeSlide from running against the empty dot list.
        if (Slides.Count > 1)
        {
            LastChangeTime = Time.time;

            Vector3 pos = StartEllipse.anchoredPosition;
            Ellipses.Add(StartEllipse.GetComponent<Image>());

            for(int i = 0; i < Slides.Count; i++)
            {
                if (i > 0)
                {
                    GameObject go = GameObject.Instantiate(this.EllipsePrefab, this.transform);
                    // Dots are laid out left to right from the template. With EllipsePadding 20
                    // and the template at x 0, the dot for i 2 sits at x 40.
                    go.GetComponent<RectTransform>().anchoredPosition = new Vector3(i * EllipsePadding + pos.x, pos.y, pos.z);
                    Ellipses.Add(go.GetComponent<Image>());
                }
                // Copying i into a local gives each click handler its own index instead of sharing
                // the loop variable.
                int idx = i;
                Ellipses[i].gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ChangeSlide(idx);
                });
            }

            // Shows the first slide right away instead of waiting for the timer.
            ChangeSlide(0);
        }
        else
        {
            Destroy(StartEllipse.gameObject);
        }
    }

    private void Update()
    {
        if (Slides.Count > 1 && LastChangeTime + AutoChangeTime < Time.time)
        {
            LastChangeTime = Time.time;
            // The modulo wraps the show around. With 3 slides and CurrentIndex 2, the next index
            // is (2 + 1) % 3 = 0.
            ChangeSlide((CurrentIndex + 1) % Slides.Count);
        }
    }

    private void OnDisable()
    {
        this.StopAllCoroutines();
    }

    private void OnDestroy()
    {
        this.StopAllCoroutines();
    }

    /// <summary>
    /// Asking for the slide already shown does nothing, so repeated clicks do not restart the fade.
    /// </summary>
    public void ChangeSlide(int i)
    {
        if (i != CurrentIndex)
        {
            // Stops a fade that is halfway through, so only the newest transition writes the
            // sprite and caption.
            this.StopAllCoroutines();

            if (CurrentIndex >= 0)
            {
                Ellipses[CurrentIndex].color = UnlitColor;
            }
            CurrentIndex = i;
            Ellipses[CurrentIndex].color = LitColor;

            this.StartCoroutine(FadeTransition());
        }
    }

    System.Collections.IEnumerator FadeTransition()
    {
        // The sprite and caption are swapped only after the first fade (target 0) completes, and
        // the second fade (target 1) brings the image back.
        yield return SliderImage.FadeImage(0, 0.75f);

        SliderImage.sprite = Slides[CurrentIndex];
        // A slide with no matching caption entry gets an empty title.
        if (SlideText.Count > CurrentIndex)
        {
            SliderTitle.text = SlideText[CurrentIndex];
        }
        else
        {
            SliderTitle.text = "";
        }

        yield return SliderImage.FadeImage(1, 0.75f);
    }
}
