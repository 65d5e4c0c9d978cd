/*
 * Shows a separator item with two headline texts and a dimmed link text beneath them; clicking the
 * link opens a localized web address. Init stores the texts and registers the headline children
 * with the sorting manager. The texts do not reach the UI until the next Update, where a dirty
 * flag makes UpdateText apply them once. While the pointer is over the link its text is drawn in
 * full colour, and it dims again when the pointer leaves.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Separator : ControllerItem
{
#pragma warning disable 169
#pragma warning disable 649
    /// <summary>
    /// Filled lazily by the Border property the first time it is read.
    /// </summary>
    private RawImage _imageBorder;
#pragma warning restore 0649
#pragma warning restore 0169

    /// <summary>
    /// Set by SetText and cleared by UpdateText, so the child texts are written once after each
    /// Init instead of every frame.
    /// </summary>
    private bool _updateText = false;
    /// <summary>
    /// Taken from the SubTextBottom child in UpdateText. It stays null when that child has no
    /// InputItem, and then the hover handlers do nothing.
    /// </summary>
    private InputItem _linkBtn;

    /// <summary>
    /// Key under which SetSortingOrders registers this item with the sorting manager; each instance
    /// gets a new one.
    /// </summary>
    private Guid _id = Guid.NewGuid();

    private string _headlineLeft = string.Empty;
    private string _headlineRight = string.Empty;
    private string _headlineSubTextBottom = string.Empty;
    /// <summary>
    /// Start replaces this with the localized value.
    /// </summary>
    private string _faqURL = "https://www.belrinor.com/vr";

    private RawImage Border
    {
        get
        {
            // Searches for the child named "Border" only while the cache is empty. On the first
            // find it applies the default icon colour, which Init then overrides with the hover
            // colour.
            if (_imageBorder == null)
            {
                GameObject go = Singleton<GUIHelper>.Instance.FindInactiveObject( gameObject, "Border" );
                if (go != null)
                {
                    _imageBorder = go.GetComponent<RawImage>();
                    _imageBorder.color = Colors.DefaultIconColor;
                }
            }
            return _imageBorder;
        }
    }

    public void Init(string headlineLeft, string headlineRight, string headlineSubTextUpper, string headlineSubTextBottom)
	{
		if (Border != null)
		{
			Border.color = Colors.HoverBGColor;
		}
		// Only stores the texts; they appear on the next Update through UpdateText.
		SetText( headlineLeft, headlineRight, headlineSubTextUpper, headlineSubTextBottom );
		SetSortingOrders();
	}

    private void SetText(string headlineLeft, string headlineRight, string headlineSubTextUpper, string headlineSubTextBottom)
    {
        _headlineLeft = headlineLeft;
        _headlineRight = headlineRight;
        _headlineSubTextBottom = headlineSubTextBottom;
        _updateText = true;
    }

    /// <summary>
    /// Registers both headline children as sub-elements under this item's id so the sorting manager
    /// can order them together with the separator.
    /// </summary>
    private void SetSortingOrders()
    {
        SortingManagerElement element = new SortingManagerElement
        {
            ElementId = _id,
            ElementGameObject = gameObject
        };

        element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "HeadlineRight")));
        element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "HeadlineLeft")));
        Singleton<SortingManager>.Instance.AddControllerSortingElement(element);
    }

    /// <summary>
    /// Runs every frame but does work only after SetText. For each text, a null or empty value
    /// deactivates its object instead of showing an empty label.
    /// </summary>
    private void UpdateText()
    {
        if (_updateText)
        {
            GameObject go = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "HeadlineLeft");
            if (go != null)
            {
                Text txt = go.GetComponent<Text>();

                if (txt != null)
                {
                    txt.color = Colors.HoverBGColor;
                    if (string.IsNullOrEmpty(_headlineLeft) == false)
                    {
                        txt.text = _headlineLeft;
                    }
                    else
                    {
                        go.SetActive(false);
                    }
                }
            }
            go = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "HeadlineRight");
            if (go != null)
            {
                Text txt = go.GetComponent<Text>();

                if (txt != null)
                {
                    txt.color = Colors.HoverBGColor;
                    if (string.IsNullOrEmpty(_headlineRight) == false)
                    {
                        txt.text = _headlineRight;
                    }
                    else
                    {
                        go.SetActive(false);
                    }
                }

                // The link text is looked up only when HeadlineRight was found, because this
                // lookup sits inside that branch.
                go = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "SubTextBottom");
                if (go != null)
                {
                    Text linkText = go.GetComponent<Text>();
                    _linkBtn = go.GetComponent<InputItem>();
                    if (linkText != null)
                    {
                        // Alpha 0.4 is the resting look of the link. EnterLinkBtn restores the
                        // full HoverBGColor and LeaveLinkBtn returns to 0.4.
                        linkText.color = new Color(Colors.HoverBGColor.r, Colors.HoverBGColor.g, Colors.HoverBGColor.b, 0.4f);
                        if (string.IsNullOrEmpty(_headlineSubTextBottom) == false)
                        {
                            linkText.text = _headlineSubTextBottom;
                        }
                        else
                        {
                            go.SetActive(false);
                        }
                    }
                    if (_linkBtn != null)
                    {
                        // The lambda reads _faqURL when the click happens, so the value Start
                        // loaded is used even though the listener is added later.
                        _linkBtn.OnClick.AddListener(() => OpenWebsite( _faqURL ));
                        _linkBtn.OnEnter.AddListener(EnterLinkBtn);
                        _linkBtn.OnLeave.AddListener(LeaveLinkBtn);
                    }
                }
            }

            _updateText = false;
        }
    }

    private void EnterLinkBtn()
    {
        if( _linkBtn != null )
        {
            Text txt = _linkBtn.gameObject.GetComponent<Text>();
            if( txt != null )
            {
                txt.color = Colors.HoverBGColor;
            }
        }
    }

    private void LeaveLinkBtn()
    {
        if ( _linkBtn != null )
        {
            Text txt = _linkBtn.gameObject.GetComponent<Text>();
            if ( txt != null )
            {
                txt.color = new Color(Colors.HoverBGColor.r, Colors.HoverBGColor.g, Colors.HoverBGColor.b, 0.4f);
            }
        }
    }

    void Start()
	{
		_type = ItemType.Separator;
        // The second argument is the address used when the localization lookup yields nothing.
        _faqURL = Singleton<LocalizationManager>.Instance.GetString( "Header_Download_VRCreate_Link", "https://www.belrinor.com/vr" );
    }

	void Update()
	{
        // The texts are applied before the base item update for this frame.
        UpdateText();
		base.Update();
	}

    private void OpenWebsite( string url )
    {
        Application.OpenURL( url );
    }
}
