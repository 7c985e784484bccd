// Stand-in for the engine's UnityEngine.UI controls (Selectable, Button, Scrollbar, InputField, Dropdown, ScrollRect): their values are kept; clicks come only from onClick.Invoke.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        private ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

        public Selectable()
        {
            interactable = true;
        }

        public bool interactable { get; set; }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        // There is no event system to move the selection in.
        public virtual void Select()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class Scrollbar : Selectable
    {
        private float m_Value;

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, 0f, 1f); }
        }
    }

    public class InputField : Selectable
    {
        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; if (textComponent != null) textComponent.text = m_Text; }
        }

        // The Text that shows what is typed (the field's child after the placeholder's): it holds the text too.
        public Text textComponent { get; set; }

        public bool readOnly { get; set; }

        // There is no keyboard focus to take.
        public void ActivateInputField()
        {
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        private List<OptionData> m_Options = new List<OptionData>();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public int value { get; set; }
    }

    public class ScrollRect : MonoBehaviour
    {
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { m_NormalizedPosition.y = value; }
        }
    }
}
