/*
 * Wraps a template-built UI InputField in a named child GameObject and routes its events through
 * the callbacks held in an InputFieldControllerData. CreateController builds the hierarchy and
 * then calls Init, which sizes the field, sets its first text and hooks per-character and
 * whole-text checks. Each typed character is tested against the text it would produce, and each
 * value change can be rewritten by a check that also moves the caret. Update runs the enter
 * callback once per gain of focus, and Leave runs the leave callback or fills an empty field with
 * "0".
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldController : MonoBehaviour
{
    private InputFieldControllerData _controllerData;

    private SphereButton _parent;
    
    /// <summary>
    /// Caret index captured at the first value change and handed by ref to IsValidDelegate; -1
    /// means none is pending.
    /// </summary>
    private int _caretPosition = -1;

    /// <summary>
    /// True while the enter handling in Update is armed; cleared on gaining focus and set again on
    /// losing focus or in Leave.
    /// </summary>
    private bool _isSetCaret = true;

    public string InputFieldText
    {
        get
        {
            if (InputField != null)
            {
                return InputField.text;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Looks up the child named InputFieldName on every access and returns its InputField
    /// component, or null when that child is absent; nothing is cached.
    /// </summary>
    private InputField InputField
    {
        get
        {
            GameObject relevantChild =
                Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, InputFieldControllerData.InputFieldName);
            if (relevantChild != null)
            {
                return relevantChild.GetComponent<InputField>();
            }

            return null;
        }
    }

    /// <summary>
    /// Length is the gap between anchor and focus whichever comes first, so anchor 3 and focus 1
    /// give 2 and count as a selection.
    /// </summary>
    private bool IsInputTextSelected
    {
        get
        {
            if (InputField != null)
            {
                int anchorPosition = InputField.selectionAnchorPosition;
                int focusPosition = InputField.selectionFocusPosition;
                int selectionLength = Mathf.Abs(anchorPosition - focusPosition);
                if (selectionLength > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Order matters: the template child has to exist before Init, because every step of Init
    /// reaches the field through the lookup by name.
    /// </summary>
    public static InputFieldController CreateController(GameObject parent, InputFieldControllerData initData, SphereButton buttonParent)
    {
        GameObject inputFieldWrapper = new GameObject(initData.Id);

        CreateInputFieldGameObject(inputFieldWrapper, InputFieldControllerData.InputFieldName);
        inputFieldWrapper.transform.parent = parent.transform;
        inputFieldWrapper.gameObject.transform.localScale = new Vector3(1, 1, 1);
        inputFieldWrapper.gameObject.transform.localPosition = Vector3.zero;

        InputFieldController controller = inputFieldWrapper.AddComponent<InputFieldController>();
        controller.Init(initData, buttonParent);

        return controller;
    }

    public void Leave()
    {
        string valueOfInputField = InputFieldText;
        if (_controllerData.LeaveControllerDelegate != null)
        {
            // A true result means the callback changed the value through its ref argument, so the
            // rewritten text is written back.
            bool hasChanged = _controllerData.LeaveControllerDelegate(ref valueOfInputField);
            if (hasChanged)
            {
                SetInputFieldText(valueOfInputField);
            }
        }
        else if (string.IsNullOrEmpty(valueOfInputField))
        {
            valueOfInputField = "0";
            SetInputFieldText(valueOfInputField);
        }

        // Rearms Update so the next focus again moves the caret to 0 and runs the enter callback.
        if (!_isSetCaret)
        {
            _isSetCaret = true;
        }
    }

    /// <summary>
    /// Null becomes an empty string, and the field is assigned only when its current text differs.
    /// </summary>
    public void SetInputFieldText(string text)
    {
        if (text == null)
        {
            text = string.Empty;
        }

        if (InputField != null && !InputField.text.Equals(text))
        {
            InputField.text = text;
        }
    }

    /// <summary>
    /// If the template or its instance is missing, the wrapper stays empty and every later
    /// InputField lookup yields null.
    /// </summary>
    private static void CreateInputFieldGameObject(GameObject wrapper, string name)
    {
        GameObject template = Singleton<TemplateManager>.Instance.GetTemplate("InputField");
        if (template != null)
        {
            GameObject go = Instantiate(template);
            if (go != null)
            {
                go.transform.parent = wrapper.transform;
                go.name = name;
                go.SetActive(true);
            }
        }
    }

    private void Init(InputFieldControllerData controllerData, SphereButton buttonParent)
    {
        _controllerData = controllerData;
        _parent = buttonParent;

        InitInputField();

        SetInputFieldText(_controllerData.InitInputText);
    }

    private void InitInputField()
    {
        if (InputField != null)
        {
            // Only x and y come from the data; the template's own z for scale and position is
            // kept.
            InputField.transform.localScale = new Vector3(_controllerData.LocalScale.x, _controllerData.LocalScale.y, InputField.transform.localScale.z);
            InputField.transform.localPosition = new Vector3(_controllerData.LocalPosition.x, _controllerData.LocalPosition.y, InputField.transform.localPosition.z);
            InputField.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            InputField.textComponent.resizeTextForBestFit = _controllerData.BestFit;
            InputField.textComponent.fontSize = _controllerData.FontSize;

            RectTransform inputFieldRectTransform = InputField.GetComponent<RectTransform>();
            if (inputFieldRectTransform != null)
            {
                inputFieldRectTransform.sizeDelta = new Vector2(_controllerData.Width, _controllerData.Height);
            }

            InputField.inputType = InputField.InputType.Standard;
            InputField.contentType = InputField.ContentType.Standard;
            InputField.characterLimit = _controllerData.MaximumInputFieldTextLength;
            InputField.onValidateInput += OnInputFieldValidate;
            InputField.onValueChanged.AddListener(OnInputFieldValueChanged);

            // Expects an InputItem on this object or one of its children; the hover listener is
            // attached to it.
            InputItem button = GetComponentInChildren<InputItem>();
            button.OnEnter.AddListener(OnHoverInputField);
        }
    }

    /// <summary>
    /// Builds the text as it will look after typing over a selection, for the per-character check.
    /// Example: "abcd" with anchor 3 and focus 1 removes "bc" from index 1 to give "ad", then
    /// inserts the new char at index 1, where the selection began.
    /// </summary>
    private string ReplaceSelectedText(string text, int charIndex, char addedChar)
    {
        if (InputField != null)
        {
            int anchorPosition = InputField.selectionAnchorPosition;
            int focusPosition = InputField.selectionFocusPosition;
            int selectionLength = Mathf.Abs(anchorPosition - focusPosition);
            int selectionStart = Mathf.Min(anchorPosition, focusPosition);
            text = text.Remove(selectionStart, selectionLength).Insert(selectionStart, string.Empty + addedChar);
        }

        return text;
    }

    private void OnHoverInputField()
    {
    }

    private void OnInputFieldValueChanged(string inputText)
    {
        bool isValid = true;
        // Keep the caret from the first change only; a stored value survives a rejected change and
        // is applied and cleared just on the path where ValueChangedDelegate is set.
        if (InputField != null && _caretPosition == -1)
        {
            _caretPosition = InputField.caretPosition;
        }

        if (_controllerData.IsValidDelegate != null)
        {
            // The callback may correct both text and caret; when it rejects the text, the
            // corrected text is written back into the field.
            isValid = _controllerData.IsValidDelegate(ref inputText, ref _caretPosition);
            if (InputField != null && !isValid)
            {
                InputField.text = inputText;
            }
        }

        if (isValid && _controllerData.ValueChangedDelegate != null)
        {
            if (InputField != null && _caretPosition != -1)
            {
                InputField.caretPosition = _caretPosition;
                _caretPosition = -1;
            }

            _controllerData.ValueChangedDelegate(inputText);
        }
    }

    private void OnEnterInputField(string inputText)
    {
        if (_controllerData.EnterControllerDelegate != null)
        {
            bool hasChanged = _controllerData.EnterControllerDelegate(ref inputText);
            if (hasChanged)
            {
                SetInputFieldText(inputText);
            }
        }
    }

    /// <summary>
    /// Rebuilds the text as it would read after this character, then asks IsCharValidDelegate about
    /// it; returning '\0' makes Unity's InputField drop the character. Example: "12" with charIndex
    /// 1 and '5' checks "152", while charIndex 2 appends to give "125".
    /// </summary>
    private char OnInputFieldValidate(string inputText, int charIndex, char addedChar)
    {
        char chosenChar = addedChar;
        if (IsInputTextSelected)
        {
            inputText = ReplaceSelectedText(inputText, charIndex, addedChar);
        }
        else if (inputText.Length > charIndex)
        {
            inputText = inputText.Insert(charIndex, string.Empty + addedChar);
        }
        else
        {
            inputText += addedChar;
        }

        if (_controllerData.IsCharValidDelegate != null)
        {
            bool isValid = _controllerData.IsCharValidDelegate(addedChar, inputText);
            if (!isValid)
            {
                chosenChar = '\0';
            }
        }

        return chosenChar;
    }

    private void Start()
    {
    }

    private void Update()
    {
        // On the first frame with focus the caret goes to 0 and the enter callback runs once; it
        // cannot run again until focus is lost or Leave is called.
        if (InputField.isFocused && _isSetCaret)
        {
            _isSetCaret = false;

            InputField.caretPosition = 0;
            OnEnterInputField(InputFieldText);
        }
        else if (!InputField.isFocused && !_isSetCaret)
        {
            _isSetCaret = true;
        }
    }
}
