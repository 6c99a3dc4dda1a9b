// Stand-in for UnityEngine.UI: the controls keep their state (text, isOn, value, options) and fire
// their change events when a setter changes the value, as Unity's do. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum InputType
        {
            Standard,
            /// <summary>
            /// Unity's InputField.InputType also has AutoCorrect, with value 1, between these two.
            /// This stub leaves it out and keeps Unity's value 2 for Password.
            /// </summary>
            Password = 2
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        static Selectable focused;
        static Selectable pendingFocus;

        [SerializeField] string m_Text = "";
        public InputType inputType;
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

        public bool isFocused
        {
            get { return focused == this; }
        }

        // Focus moves at the end of the frame, as the event system does.
        public void Select()
        {
            Focus(this);
        }

        internal static void Focus(Selectable s)
        {
            pendingFocus = s;
        }

        internal static void ApplyFocus()
        {
            if (pendingFocus != null)
            {
                focused = pendingFocus;
                pendingFocus = null;
            }
        }
    }

    // What Dropdown and TMP_Dropdown share: the options, and a value whose change fires onValueChanged.
    public abstract class DropdownBase<TOption> : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] int m_Value;
        public List<TOption> options = new List<TOption>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        protected abstract TOption Option(string text);

        protected abstract string TextOf(TOption option);

        protected abstract void ShowCaption(string text);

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

        public void RefreshShownValue()
        {
            ShowCaption(m_Value >= 0 && m_Value < options.Count ? TextOf(options[m_Value]) : "");
        }

        public void AddOptions(List<string> list)
        {
            foreach (string s in list)
            {
                options.Add(Option(s));
            }
            RefreshShownValue();
        }
    }

    public class Dropdown : DropdownBase<Dropdown.OptionData>
    {
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public Text captionText;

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

    public class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public bool childControlWidth;
        public bool childControlHeight;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }
}
