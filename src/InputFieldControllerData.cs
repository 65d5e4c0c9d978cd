/*
 * Holds the layout values and callbacks that InputFieldController reads in Init and in its event
 * handlers. The controller keeps a reference to this object and reads each callback when its event
 * fires, so a callback assigned after creation still takes effect; an unset callback is skipped
 * and the controller uses its own fallback.
 */
using UnityEngine;

public class InputFieldControllerData
{
    /// <summary>
    /// Name given to the instantiated template child and used again to find it.
    /// </summary>
    public const string InputFieldName = "InputField";
    private string _id = string.Empty;
    private string _initInputText = string.Empty;

    private Vector2 _localScale = new Vector2(1.5f, 1.5f);
    private Vector2 _localPosition = new Vector2(0.0f, -120.0f);
    private float _width = 105.0f;
    private float _height = 40f;
    private bool _bestFit = true;
    private int _fontSize = 32;
    private ValueChangedDelegate _valueChangedDelegate;
    /// <summary>
    /// Gets the added character and the whole text as it would read with it; returning false drops
    /// the character.
    /// </summary>
    private IsCharValidDelegate _isCharValidDelegate;
    /// <summary>
    /// Gets the text and caret by ref; returning false makes the controller write the edited text
    /// back into the field.
    /// </summary>
    private IsValidDelegate _isValidDelegate;
    /// <summary>
    /// Gets the text by ref; returning true means it changed and is written back to the field.
    /// </summary>
    private LeaveControllerDelegate _leaveControllerDelegate;
    private EnterControllerDelegate _enterControllerDelegate;
    /// <summary>
    /// Left at 0 unless set; it becomes InputField.characterLimit, where 0 means no limit.
    /// </summary>
    private int _maximumInputFieldTextLength;

    public ValueChangedDelegate ValueChangedDelegate
    {
        get { return _valueChangedDelegate; }
        set { _valueChangedDelegate = value; }
    }

    public IsCharValidDelegate IsCharValidDelegate
    {
        get { return _isCharValidDelegate; }
        set { _isCharValidDelegate = value; }
    }

    public IsValidDelegate IsValidDelegate
    {
        get { return _isValidDelegate; }
        set { _isValidDelegate = value; }
    }

    public LeaveControllerDelegate LeaveControllerDelegate
    {
        get { return _leaveControllerDelegate; }
        set { _leaveControllerDelegate = value; }
    }

    public EnterControllerDelegate EnterControllerDelegate
    {
        get { return _enterControllerDelegate; }
        set { _enterControllerDelegate = value; }
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public string Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public string InitInputText
    {
        get { return _initInputText; }
        set { _initInputText = value; }
    }

    public int MaximumInputFieldTextLength
    {
        get { return _maximumInputFieldTextLength; }
        set { _maximumInputFieldTextLength = value; }
    }

    public Vector2 LocalScale
    {
        get { return _localScale; }
        set { _localScale = value; }
    }

    public Vector2 LocalPosition
    {
        get { return _localPosition; }
        set { _localPosition = value; }
    }

    public float Width
    {
        get { return _width; }
        set { _width = value; }
    }

    public float Height
    {
        get { return _height; }
        set { _height = value; }
    }

    public bool BestFit
    {
        get { return _bestFit; }
        set { _bestFit = value; }
    }

    public int FontSize
    {
        get { return _fontSize; }
        set { _fontSize = value; }
    }
}
