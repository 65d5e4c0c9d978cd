/*
 * Drives a static touch button through the events of the InputItem it requires. Init replaces that
 * item's listeners with internal handlers, sets the icon, button text and tooltip from localized
 * strings keyed by Id, hides the tooltip, sets the default background color and registers sorting
 * orders. Pointer handlers then recolor a private copy of the Sphere child's material and show or
 * hide the tooltip. Tooltip text changes are only stored and flagged, and Update writes them on
 * the next frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Class representing an static touchbutton.
/// </summary>
[RequireComponent(typeof(InputItem))]
public class StaticButton : ControllerItemWithText
{
    private UnityEngine.Material _backgroundMaterial;
    private RawImage _imageIcon;
    private Renderer _backgroundSphereRenderer;
    /// <summary>
    /// A per-instance Guid, used only as the sorting element id; it is separate from Id, which
    /// builds the localization keys.
    /// </summary>
    private Guid _id = Guid.NewGuid();

    /// <summary>
    /// Starts false so the first SetToolTippText call marks the text dirty even when both strings
    /// equal the empty defaults.
    /// </summary>
    private bool _TTtextInitialized = false;
    private string _TTtext = string.Empty;
    private string _TTsubtext = string.Empty;

    /// <summary>
    /// Dirty flag, set when the tooltip strings change and cleared by UpdateTTText after it writes
    /// them.
    /// </summary>
    private bool _TTupdateText = false;
    private Text _TTsubTextComponent;
    private Text _TTtextComponent;
    private GameObject _toolTippArea;
    private bool _toolTippAreaInitialized = false;

    public StaticButton()
    {
        _type = ItemType.Button;
    }

    private GameObject ToolTippArea
    {
        get
        {
            // While no object is cached, each access searches the hierarchy again for
            // ToolTippBackground; once found, the object is reused.
            if (_toolTippArea == null && !_toolTippAreaInitialized)
            {
                _toolTippArea = GUIHelper.Instance.FindInactiveObject(gameObject, "ToolTippBackground", false);
            }
            return _toolTippArea;
        }
    }

    protected Text TTSubText
    {
        get
        {
            // Searched under the tooltip area, so it stays null when ToolTippBackground or its
            // TTSubText child is absent; callers null-check the result.
            if (_TTsubTextComponent == null && ToolTippArea != null)
            {
                GameObject textObject = GUIHelper.Instance.FindInactiveObject(ToolTippArea, "TTSubText", true);
                if (textObject != null)
                {
                    _TTsubTextComponent = textObject.GetComponent<Text>();
                }
            }
            return _TTsubTextComponent;
        }
    }

    protected Text TTText
    {
        get
        {
            if (_TTtextComponent == null && ToolTippArea != null)
            {
                GameObject textObject = GUIHelper.Instance.FindInactiveObject(ToolTippArea, "TTText", true);
                if (textObject != null)
                {
                    _TTtextComponent = textObject.GetComponent<Text>();
                }
            }
            return _TTtextComponent;
        }
    }

    /// <summary>
    /// Getter of sphere background material to color when button is hovered or clicked.
    /// </summary>
    /// <returns> An material of button background.</returns>
    private UnityEngine.Material BackgroundMaterial
    {
        get
        {
            if (_backgroundMaterial == null)
            {
                // find inactive
                GameObject backgroundObject = GUIHelper.Instance.FindInactiveObject(gameObject, "Sphere", false);
                if (backgroundObject != null)
                {
                    _backgroundSphereRenderer = backgroundObject.GetComponent<Renderer>();
                    if (_backgroundSphereRenderer != null)
                    {
                        // The renderer gets its own copy of the material, so the hover, press and
                        // default colors set later change only this button and not others sharing
                        // the original material.
                        _backgroundMaterial = new UnityEngine.Material(_backgroundSphereRenderer.material);
                        _backgroundSphereRenderer.material = _backgroundMaterial;
                    }
                }
            }
            return _backgroundMaterial;
        }
    }

    /// <summary>
    /// Getter of icon image.
    /// </summary>
    /// <returns> An image of icon.</returns>
    private RawImage Icon
    {
        get
        {
            if (_imageIcon == null)
            {
                // find inactive
                GameObject iconObject = GUIHelper.Instance.FindInactiveObject(gameObject, "Icon", false);
                if (iconObject != null)
                {
                    _imageIcon = iconObject.GetComponent<RawImage>();
                    _imageIcon.color = Colors.DefaultIconColor;
                }
            }
            return _imageIcon;
        }
    }

    /// <summary>
    /// The button was clicked.
    /// </summary>
    private void InternalOnClick()
    {
        OnClick.Invoke();
    }

    /// <summary>
    /// The button was released. -> for that situation hover effect is more appropriate.
    /// </summary>
    private void InternalOnEndOfClick()
    {
        // Releasing returns to the hover look rather than the default one, and can reopen the
        // tooltip just as InternalOnEnter does.
        InternalOnEnter();
    }

    private void InternalOnEnter()
    {
        BackgroundMaterial.color = Colors.HoverBGColor;
        // The tooltip opens only when there is subtext, so a button with a header but an empty
        // tooltip body shows none.
        if (ToolTippArea != null && !String.IsNullOrEmpty(_TTsubtext))
        {
            ToolTippArea.SetActive(true);
        }
    }

    private void InternalOnLeave()
    {
        BackgroundMaterial.color = Colors.DefaultBGColor;
        if (ToolTippArea != null)
        {
            ToolTippArea.SetActive(false);
        }
    }

    private void InternalOnDown()
    {
        BackgroundMaterial.color = Colors.PressedBGColor;
    }

    public void Init(Texture2D iconTexture)
    {
        InputItem item = gameObject.GetComponent<InputItem>();
        if (item != null)
        {
            // Each event is cleared before its handler is added, so a repeated Init leaves one
            // handler per event, though it also drops listeners added elsewhere.
            item.OnClick.RemoveAllListeners();
            item.OnClick.AddListener(InternalOnClick);

            item.OnEnter.RemoveAllListeners();
            item.OnEnter.AddListener(InternalOnEnter);

            item.OnLeave.RemoveAllListeners();
            item.OnLeave.AddListener(InternalOnLeave);

            item.OnDown.RemoveAllListeners();
            item.OnDown.AddListener(InternalOnDown);

            item.OnEndOfClick.RemoveAllListeners();
            item.OnEndOfClick.AddListener(InternalOnEndOfClick);
        }

        SetIcon(iconTexture);
        // Keys are built from Id: with Id "Save" the lookups use TT_Save_HEADER and TT_Save_TEXT.
        // The header serves as both button text and tooltip title.
        SetText(LocalizationManager.Instance.GetString("TT_" + Id + "_HEADER", string.Empty), string.Empty);
        SetToolTippText(LocalizationManager.Instance.GetString("TT_" + Id + "_HEADER", string.Empty), LocalizationManager.Instance.GetString("TT_" + Id + "_TEXT", string.Empty));

        if (ToolTippArea != null)
        {
            ToolTippArea.SetActive(false);
        }

        // Sets the resting color explicitly, because the material copy starts with whatever color
        // the source material had.
        BackgroundMaterial.color = Colors.DefaultBGColor;

        SetSortingOrders();
    }

    /// <summary>
    /// Sets the texture of the button icon.
    /// </summary>
    /// <param name="iconTexture"> The icon texture.</param>
    public void SetIcon(Texture2D iconTexture)
    {
        if (Icon != null)
        {
            // A null texture keeps the current image, but the color is still reset to the default.
            if (iconTexture != null)
            {
                Icon.texture = iconTexture;
            }
            Icon.color = Colors.DefaultIconColor;
        }
    }

    private void SetToolTippTextInternal(string text, string subtext)
    {
        // Only a real change marks the text dirty, so calling this every frame with the same
        // strings causes no text writes.
        if (!_TTtextInitialized || text != _TTtext || subtext != _TTsubtext)
        {
            _TTtextInitialized = true;
            _TTtext = text;
            _TTsubtext = subtext;
            _TTupdateText = true;
        }
    }

    protected virtual void SetToolTippText(string text, string subtext)
    {
        SetToolTippTextInternal(text, subtext);
    }

    private void UpdateTTText()
    {
        // The flag is cleared even if neither Text component was found, so strings set while the
        // tooltip is missing are not written later unless they change again.
        if (_TTupdateText)
        {
            if (TTText != null)
            {
                TTText.color = Colors.TooltippColor;
                TTText.text = _TTtext;
            }

            if (TTSubText != null)
            {
                TTSubText.color = Colors.TooltippColor;
                TTSubText.text = _TTsubtext;
            }

            _TTupdateText = false;
        }
    }

    private void SetSortingOrders()
    {
        // Sub-element numbers group the children: Sphere gets 0, the two description texts 1, the
        // tooltip background 2, and the icon plus both tooltip texts 3.
        SortingManagerElement item = new SortingManagerElement(); 
        item.ElementId = _id;
        item.ElementGameObject = gameObject;

        GameObject toolTipBackground = GUIHelper.Instance.GetChildFromGameObject(gameObject, "ToolTippBackground");

        item.AddSubElement(new SortingManagerSubElement(
            GUIHelper.Instance.GetChildFromGameObject(gameObject, "Sphere")
            , 0));

        item.AddSubElement(new SortingManagerSubElement(
            GUIHelper.Instance.GetChildFromGameObject(gameObject, "ButtonDescription")
            , 1));

        item.AddSubElement(new SortingManagerSubElement(
            GUIHelper.Instance.GetChildFromGameObject(gameObject, "ButtonSubDescription")
            , 1));

        item.AddSubElement(new SortingManagerSubElement(
            toolTipBackground
            , 2));

        item.AddSubElement(new SortingManagerSubElement(
            GUIHelper.Instance.GetChildFromGameObject(gameObject, "Icon")
            , 3));

        item.AddSubElement(new SortingManagerSubElement(
            GUIHelper.Instance.GetChildFromGameObject(toolTipBackground, "TTSubText")
            , 3));
        
        item.AddSubElement(new SortingManagerSubElement(
            GUIHelper.Instance.GetChildFromGameObject(toolTipBackground, "TTText")
            , 3));

        SortingManager.Instance.AddControllerSortingElement(item);
    }
    
    private void Start()
    {
    }

    private void Update()
    {
        // Pending tooltip text is written before the base class update runs each frame.
        UpdateTTText();

        base.Update();
    }
}
