// Stand-in for TextMeshPro (TMPro): text, input field and dropdown that keep their state and fire
// their change events as the real ones do. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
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
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Select only records a pending focus shared with InputField. Unlike TMPro's
        /// TMP_InputField, this stub has no isFocused, so whether this field got the focus cannot
        /// be read from it.
        /// </summary>
        public void Select()
        {
            InputField.Focus(this);
        }
    }

    public class TMP_Dropdown : DropdownBase<TMP_Dropdown.OptionData>
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public TMP_Text captionText;

        protected override OptionData Option(string text)
        {
            return new OptionData(text);
        }

        protected override string TextOf(OptionData option)
        {
            return option.text;
        }

        protected override void ShowCaption(string text)
        {
            if (captionText != null)
            {
                captionText.text = text;
            }
        }
    }
}
