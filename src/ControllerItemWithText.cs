/*
 * Adds a main text label and a sub text label to a controller item and writes them in a deferred
 * way. SetText stores the strings and raises a dirty flag only when they change. Update then
 * pushes them into the Text components once and clears the flag before running the base item's
 * Update. The Text and Canvas components are found lazily among the item's children by fixed names
 * and cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerItemWithText : ControllerItem
{
    private string _text = string.Empty;
    private string _subtext = string.Empty;
    /// <summary>
    /// _updateText marks text waiting for UpdateText; _textInitialized makes the first SetText flag
    /// an update even when both strings equal the initial empty values.
    /// </summary>
    private bool _updateText = false;
    private bool _textInitialized = false;

    private Text _subTextObj;
    private Text _buttonDescriptionTop;
    private Text _buttonDescriptionBottom;

    private Canvas _textCanvas;

    private GameObject _buttonDescriptionTopGameObject;
    private GameObject _buttonDescriptionBottomGameObject;

    public ControllerItemWithText()
    {
    }

    protected Text ButtonDescriptionTop
    {
        get
        {
            if (_buttonDescriptionTop == null && ButtonDescriptionTopGameObject != null)
            {
                _buttonDescriptionTop = ButtonDescriptionTopGameObject.GetComponent<Text>();
            }

            return _buttonDescriptionTop;
        }
    }

    protected Text ButtonDescriptionBottom
    {
        get
        {
            if (_buttonDescriptionBottom == null && ButtonDescriptionBottomGameObject != null)
            {
                _buttonDescriptionBottom = ButtonDescriptionBottomGameObject.GetComponent<Text>();
            }

            return _buttonDescriptionBottom;
        }
    }

	/// <summary>
	/// The setter lets a caller supply the label object directly, which skips the search for
	/// "ButtonDescription".
	/// </summary>
	public GameObject ButtonDescriptionTopGameObject
    {
        get
        {
            if (_buttonDescriptionTopGameObject == null)
            {
                _buttonDescriptionTopGameObject = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "ButtonDescription", true);
            }

            return _buttonDescriptionTopGameObject;
        }

        set
        {
            _buttonDescriptionTopGameObject = value;
        }
    }

    public GameObject ButtonDescriptionBottomGameObject
    {
        get
        {
            if (_buttonDescriptionBottomGameObject == null)
            {
                _buttonDescriptionBottomGameObject = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "ButtonDescription2", true);
            }

            return _buttonDescriptionBottomGameObject;
        }

        set
        {
            _buttonDescriptionBottomGameObject = value;
        }
    }

    /// <summary>
    /// Canvas taken from the same object as the top description; null when that object is absent.
    /// </summary>
    protected Canvas TextCanvas
    {
        get
        {
            if (_textCanvas == null && ButtonDescriptionTopGameObject != null)
            {
                _textCanvas = ButtonDescriptionTopGameObject.GetComponent<Canvas>();
            }

            return _textCanvas;
        }
    }

    protected Text SubText
    {
        get
        {
            if (_subTextObj == null)
            {
                GameObject gameObject = Singleton<GUIHelper>.Instance.FindInactiveObject(base.gameObject, "ButtonSubDescription", true);
                if (gameObject != null)
                {
                    _subTextObj = gameObject.GetComponent<Text>();
                }
            }

            return _subTextObj;
        }
    }

    protected virtual void SetText(string text, string subtext)
    {
        // Example: SetText("", "") on a new item flags an update because _textInitialized is
        // false; calling SetText("", "") again then changes nothing.
        if (!_textInitialized || text != _text || subtext != _subtext)
        {
            _textInitialized = true;
            _text = text;
            _subtext = subtext;

            _updateText = true;
        }
    }

    /// <summary>
    /// Both labels get Colors.PressedIconColor along with their text. The flag is cleared even when
    /// neither Text was found, so text set before the labels exist is not applied again until
    /// SetText receives different values.
    /// </summary>
    private void UpdateText()
    {
        if (_updateText)
        {
            if (ButtonDescriptionTop != null)
            {
                ButtonDescriptionTop.color = Colors.PressedIconColor;
                ButtonDescriptionTop.text = _text;
            }

            if (SubText != null)
            {
                SubText.color = Colors.PressedIconColor;
                SubText.text = _subtext;
            }

            _updateText = false;
        }
    }

    protected void Update()
    {
        // Text is applied before the base item's Update runs in the same frame.
        UpdateText();

        base.Update();
    }

}
