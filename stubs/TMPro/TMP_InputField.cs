// Stand-in for TMPro.TMP_InputField: single-line text entry; focus by click or selection selects all the text (as TMP's onFocusSelectAll), typing from Input.inputString.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = string.Empty;
        private string m_OriginalText = string.Empty;
        private bool m_AllowInput;
        // the whole text is selected (on focus): the first edit replaces it
        private bool m_AllSelected;
        private int m_CharacterLimit;
        private TMP_Text m_TextComponent;
        private TMP_FontAsset m_GlobalFontAsset;
        private float m_GlobalPointSize = 14f;
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>
        /// Only stored, and nothing in this stub reads it, whereas TMP clips and scrolls the text
        /// within this viewport.
        /// </summary>
        public RectTransform textViewport { get; set; }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        // Setting a different text calls the onValueChanged listeners, as in TMP.
        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        // 0: no limit; a longer text is cut.
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Mathf.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                {
                    SetText(m_Text.Substring(0, m_CharacterLimit), true);
                }
            }
        }

        // The font of the text component.
        public TMP_FontAsset fontAsset
        {
            get { return m_GlobalFontAsset; }
            set
            {
                m_GlobalFontAsset = value;
                if (m_TextComponent != null && value != null)
                {
                    m_TextComponent.font = value;
                }
            }
        }

        // The font size of the text component.
        public float pointSize
        {
            get { return m_GlobalPointSize; }
            set
            {
                m_GlobalPointSize = Mathf.Max(0f, value);
                if (m_TextComponent != null)
                {
                    m_TextComponent.fontSize = m_GlobalPointSize;
                }
            }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        /// <summary>
        /// Focus starts at once here, so isFocused is true right after the call; TMP only sets a
        /// flag and starts the edit in its next LateUpdate.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled || !IsInteractable() || m_AllowInput)
            {
                return;
            }
            m_OriginalText = m_Text;
            m_AllowInput = true;
            m_AllSelected = true;
        }

        // Ends editing: the onEndEdit listeners get the text.
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        // As in TMP: disabled (its object hidden), the field ends the edit.
        protected virtual void OnDisable()
        {
            DeactivateInputField();
        }

        // While focused, each frame's typed characters edit the text: backspace deletes, Enter ends editing,
        // Escape restores the text from before editing and ends editing. While the whole text is selected, a typed
        // character or backspace replaces it.
        protected virtual void LateUpdate()
        {
            if (!m_AllowInput)
            {
                return;
            }
            if (!IsInteractable())
            {
                DeactivateInputField();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SetText(m_OriginalText, true);
                DeactivateInputField();
                return;
            }
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed))
            {
                return;
            }
            // There is no caret here: typed characters are appended and backspace removes the last
            // one, whereas TMP edits at a caret that arrow keys and clicks move.
            string edited = m_Text;
            foreach (char c in typed)
            {
                if (m_AllSelected && (c == '\b' || !char.IsControl(c)))
                {
                    edited = string.Empty;
                }
                m_AllSelected = false;
                if (c == '\b')
                {
                    if (edited.Length > 0)
                    {
                        edited = edited.Substring(0, edited.Length - 1);
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    // TMP also invokes onSubmit on Enter; this stub has no such event, so only
                    // onEndEdit listeners learn of it.
                    SetText(edited, true);
                    DeactivateInputField();
                    return;
                }
                else if (!char.IsControl(c) && (m_CharacterLimit == 0 || edited.Length < m_CharacterLimit))
                {
                    edited += c;
                }
            }
            SetText(edited, true);
        }

        private void SetText(string value, bool sendCallback)
        {
            string newText = value ?? string.Empty;
            if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
            {
                newText = newText.Substring(0, m_CharacterLimit);
            }
            if (newText == m_Text)
            {
                return;
            }
            m_Text = newText;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
