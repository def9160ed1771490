// Part of the plain engine stand-in: ScrollRect, InputField and Dropdown (plain state; events fire when the values are set).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Nothing in this stub moves the content on its own: Rebuild and the drag and scroll handlers
    /// below have empty bodies, whereas Unity's ScrollRect drags, scrolls and applies elasticity
    /// and inertia itself.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Normalized;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get; set; }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float horizontalScrollbarSpacing { get; set; }
        public float verticalScrollbarSpacing { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public Vector2 normalizedPosition
        {
            get { return m_Normalized; }
            set { SetNormalized(value); }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_Normalized.x; }
            set { SetNormalized(new Vector2(value, m_Normalized.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Normalized.y; }
            set { SetNormalized(new Vector2(m_Normalized.x, value)); }
        }

        /// <summary>
        /// Here a new position is stored, copied to the scrollbars without their events, and
        /// onValueChanged fires at once; the content's anchored position is never moved, whereas
        /// Unity moves the content to match the normalized position.
        /// </summary>
        void SetNormalized(Vector2 v)
        {
            if (v == m_Normalized) return;
            m_Normalized = v;
            if (horizontalScrollbar != null) horizontalScrollbar.SetValueWithoutNotify(v.x);
            if (verticalScrollbar != null) verticalScrollbar.SetValueWithoutNotify(v.y);
            m_OnValueChanged.Invoke(v);
        }

        public virtual void StopMovement() { velocity = Vector2.zero; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
        protected virtual void SetContentAnchoredPosition(Vector2 position) { if (m_Content != null) m_Content.anchoredPosition = position; }
    }


    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum CharacterValidation { None = 0, Integer = 1, Decimal = 2, Alphanumeric = 3, Name = 4, EmailAddress = 5 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] bool m_Focused;

        protected InputField() { }

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public ContentType contentType
        {
            get { return m_ContentType; }
            // Autocorrected, Pin and Custom fall through with inputType and characterValidation
            // left as they were; Unity also sets them for Autocorrected (AutoCorrect input) and
            // Pin (Password input, Integer validation).
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.Password: inputType = InputType.Password; characterValidation = CharacterValidation.None; break;
                    case ContentType.IntegerNumber: inputType = InputType.Standard; characterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: inputType = InputType.Standard; characterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: inputType = InputType.Standard; characterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.EmailAddress: inputType = InputType.Standard; characterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Name: inputType = InputType.Standard; characterValidation = CharacterValidation.Name; break;
                    case ContentType.Standard: inputType = InputType.Standard; characterValidation = CharacterValidation.None; break;
                }
            }
        }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public bool multiLine { get { return lineType != LineType.SingleLine; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); } }
        public bool readOnly { get; set; }
        public bool isFocused { get { return m_Focused; } }
        /// <summary>
        /// Always false in this stub, whereas Unity reports true after editing was cancelled with
        /// Escape.
        /// </summary>
        public bool wasCanceled { get { return false; } }
        public bool shouldHideMobileInput { get; set; }
        public bool shouldActivateOnSelect { get; set; } = true;
        public char asteriskChar { get; set; } = '*';
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public bool customCaretColor { get; set; }
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        [Obsolete("onValueChange has been renamed to onValueChanged")]
        public OnChangeEvent onValueChange { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        /// <summary>
        /// Neither characterValidation nor onValidateInput is applied here, so any characters are
        /// accepted; Unity filters set text through them when either is present.
        /// </summary>
        void SetText(string value, bool sendCallback)
        {
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = Math.Min(caretPosition, value.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled) return;
            m_Focused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }

        public void MoveTextEnd(bool shift) { caretPosition = selectionFocusPosition = m_Text.Length; if (!shift) selectionAnchorPosition = caretPosition; }
        public void MoveTextStart(bool shift) { caretPosition = selectionFocusPosition = 0; if (!shift) selectionAnchorPosition = 0; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Keyboard input is never read in this stub, unlike Unity, which edits the text from key
        /// events here; text changes only through text or SetTextWithoutNotify.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] bool m_Shown;

        protected Dropdown() { }

        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }
        public float alphaFadeSpeed { get; set; } = 0.15f;
        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public bool IsExpanded { get { return m_Shown; } }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int v, bool sendCallback)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null) { captionImage.sprite = data?.image; captionImage.enabled = captionImage.sprite != null; }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) this.options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (var o in options) this.options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>
        /// Only a flag is set here; no list is built from template, unlike Unity, which creates and
        /// shows the item list.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) m_Shown = true; }
        public void Hide() { m_Shown = false; }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }
}
