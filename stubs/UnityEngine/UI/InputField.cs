// Stand-in for UnityEngine.UI.InputField (engine UI text entry): holds text, caret and selection; the text setter validates, limits and fires onValueChanged; ActivateInputField focuses it at the next LateUpdate and DeactivateInputField ends editing, firing onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard = 0, Custom = 9 }
        public enum InputType { Standard = 0 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] string m_Text = string.Empty;

        int m_CaretPosition;
        int m_CaretSelectPosition;
        bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;

        protected InputField() { }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        /// <summary>Called for each character that enters the text; returning '\0' drops the character.</summary>
        public OnValidateInput onValidateInput { get; set; }

        /// <summary>The Text that shows the field's content; it is given the text whenever the text changes.</summary>
        public Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        /// <summary>Standard sets inputType to Standard; the other settings make the content type Custom.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                if (value == ContentType.Standard) m_InputType = InputType.Standard;
            }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set
            {
                if (m_InputType == value) return;
                m_InputType = value;
                m_ContentType = ContentType.Custom;
            }
        }

        /// <summary>A single-line field drops line breaks and tabs from the text it is given.</summary>
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }

        /// <summary>The most characters the text may have; 0 means no limit.</summary>
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }

        /// <summary>
        /// Setting a different text removes '\0' (and, single-line, line breaks and tabs), passes each
        /// character through onValidateInput when set, cuts to characterLimit, puts the caret within the
        /// new text, updates textComponent and fires onValueChanged.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public bool isFocused { get { return m_AllowInput; } }

        /// <summary>The caret (the moving end of the selection); setting it clears the selection.</summary>
        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        /// <summary>Where the selection starts, within 0..text length.</summary>
        public int selectionAnchorPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = ClampPosition(value); }
        }

        /// <summary>Where the selection ends, within 0..text length.</summary>
        public int selectionFocusPosition
        {
            get { return m_CaretSelectPosition; }
            set { m_CaretSelectPosition = ClampPosition(value); }
        }

        /// <summary>Asks for focus: the field takes it at its next LateUpdate, selecting all its text.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_ShouldActivateNextUpdate = true;
        }

        /// <summary>Ends editing of a focused field: it loses focus, the caret goes to 0 and onEndEdit fires with the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (IsInteractable())
            {
                m_CaretPosition = m_CaretSelectPosition = 0;
                m_OnEndEdit.Invoke(m_Text);
            }
        }

        protected virtual void LateUpdate()
        {
            if (!m_ShouldActivateNextUpdate) return;
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) ActivateInputFieldInternal();
        }

        protected override void OnDisable()
        {
            m_ShouldActivateNextUpdate = false;
            DeactivateInputField();
            base.OnDisable();
        }

        internal override void OnSelected()
        {
            ActivateInputField();
        }

        internal override void OnDeselected()
        {
            DeactivateInputField();
        }

        void ActivateInputFieldInternal()
        {
            SetSelected(this);
            m_AllowInput = true;
            m_CaretPosition = 0;
            m_CaretSelectPosition = m_Text.Length;
        }

        int ClampPosition(int pos)
        {
            if (pos < 0) return 0;
            return pos > m_Text.Length ? m_Text.Length : pos;
        }

        void SetText(string value)
        {
            if (value == null) value = string.Empty;
            if (m_Text == value) return;
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);

            OnValidateInput validate = onValidateInput;
            if (validate != null)
            {
                m_Text = string.Empty;
                m_CaretPosition = m_CaretSelectPosition = value.Length;
                int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                for (int i = 0; i < count; i++)
                {
                    char c = validate(m_Text, m_Text.Length, value[i]);
                    if (c != '\0') m_Text += c;
                }
            }
            else
            {
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            }

            if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            else if (m_CaretSelectPosition > m_Text.Length) m_CaretSelectPosition = m_Text.Length;

            UpdateLabel();
            m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }
    }
}
