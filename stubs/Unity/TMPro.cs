// Stand-in for TextMeshPro (Unity can't be had here): text, input field and dropdown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public enum InputType { Standard, Password }

        public string text = "";
        public InputType inputType;
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public List<OptionData> options = new List<OptionData>();
        public TextMeshProUGUI captionText;
        public RectTransform template;
        [SerializeField]
        int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                // No onValueChanged event exists or fires in this stub, unlike TextMeshPro's
                // dropdown.
                m_Value = System.Math.Clamp(value, 0, System.Math.Max(options.Count - 1, 0));
                RefreshShownValue();
            }
        }

        protected virtual void Start()
        {
        }

        public void RefreshShownValue()
        {
            if (captionText && m_Value >= 0 && m_Value < options.Count)
                captionText.text = options[m_Value].text;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (transform.Find("Dropdown List"))
                return;
            // Only the template is cloned here; TextMeshPro also fills the list with an item per
            // option.
            var list = Instantiate(template, transform);
            list.name = "Dropdown List";
            list.gameObject.SetActive(true);
            if (!list.GetComponent<ScrollRect>())
                list.gameObject.AddComponent<ScrollRect>();
        }

        public void Hide()
        {
            var list = transform.Find("Dropdown List");
            if (list)
                DestroyImmediate(list.gameObject);
        }
    }
}
