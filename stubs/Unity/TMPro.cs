// Stand-in for TextMeshPro (TMPro): text, input field and dropdown that keep their state and fire
// their change events as the real ones do. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public FontStyles fontStyle;
        public float fontSize = 36;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = "";
        public TMP_Text textComponent;
        public bool richText = true;
        public bool readOnly;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                if (textComponent != null)
                {
                    textComponent.text = value;
                }
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused
        {
            get { return InputField.Focused == (Object)this; }
        }

        public void Select()
        {
            InputField.Focus(this);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            m_Value = input;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> list)
        {
            foreach (string s in list)
            {
                options.Add(new OptionData(s));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> list)
        {
            options.AddRange(list);
            RefreshShownValue();
        }
    }
}
