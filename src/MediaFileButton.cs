/*
 * Shows one media file as a sphere button: Init loads the file record from a path, asks for its
 * texture and thumbnail, labels it with the file name and creation date, and routes the
 * InputItem's pointer events to background colour changes. Border and inner sphere each get their
 * own material copy, so tinting or texturing one button leaves the others alone. Update polls
 * until the thumbnail exists and then puts it on the inner sphere once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputItem))]
public class MediaFileButton : ControllerItemWithText
{
    private VRMediaFile _vrxFile;
    private GameObject _sphere;
    private Material _innerMaterial;
    private bool _vrxPreviewLoaded;
    private bool _isInitialized;
    private Material _backgroundMaterial;
    private RawImage _imageIcon;
    /// <summary>
    /// Fresh per instance; identifies this button's element in the SortingManager.
    /// </summary>
    private Guid _id = Guid.NewGuid();

    /// <summary>
    /// Built on first use by copying the BorderSphere renderer's material and assigning the copy
    /// back; stays null when that child or its renderer is not found.
    /// </summary>
    private Material BackgroundMaterial
    {
        get
        {
            if (_backgroundMaterial == null)
            {
                GameObject borderSphere = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "BorderSphere", false);
                if (borderSphere != null)
                {
                    Renderer borderSphereRenderer = borderSphere.GetComponent<Renderer>();
                    if (borderSphereRenderer != null)
                    {
                        _backgroundMaterial = new Material(borderSphereRenderer.material);
                        borderSphereRenderer.material = _backgroundMaterial;
                    }
                }
            }

            return _backgroundMaterial;
        }
    }

    private void InternalOnClick()
    {
        OnClick.Invoke();
    }

    /// <summary>
    /// The end of a click returns to the hover colour, not the default one.
    /// </summary>
    private void InternalOnEndOfClick()
    {
        InternalOnEnter();
    }

    private void InternalOnEnter()
    {
        BackgroundMaterial.color = Colors.HoverBGColor;
    }

    private void InternalOnLeave()
    {
        BackgroundMaterial.color = Colors.DefaultBGColor;
    }

    private void InternalOnDown()
    {
        BackgroundMaterial.color = Colors.PressedBGColor;
    }

    public void Init(string vrxPath)
    {
        _vrxFile = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(vrxPath);
        _vrxPreviewLoaded = false;
        _vrxFile.GetTexture(); // load file
        _vrxFile.GetThumb(true); // load thumb

        InputItem inputItem = gameObject.GetComponent<InputItem>();
        if (inputItem != null)
        {
            // Clearing before adding keeps repeated Init calls from stacking handlers.
            inputItem.OnClick.RemoveAllListeners();
            inputItem.OnClick.AddListener(InternalOnClick);

            inputItem.OnEnter.RemoveAllListeners();
            inputItem.OnEnter.AddListener(InternalOnEnter);

            inputItem.OnLeave.RemoveAllListeners();
            inputItem.OnLeave.AddListener(InternalOnLeave);

            inputItem.OnDown.RemoveAllListeners();
            inputItem.OnDown.AddListener(InternalOnDown);

            inputItem.OnEndOfClick.RemoveAllListeners();
            inputItem.OnEndOfClick.AddListener(InternalOnEndOfClick);
        }

        // The date uses the short date format of the system language.
        SetText(_vrxFile.Filename, _vrxFile.CreationTime.ToString(LocalizationManager.GetSystemLanguageShortDateFormatString()));

        BackgroundMaterial.color = Colors.DefaultBGColor;
        _sphere = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Sphere", false);
        // The inner material is made only once, so a second Init reuses it.
        if (_sphere != null && _innerMaterial == null)
        {
            _innerMaterial = new Material(_sphere.GetComponent<Renderer>().material);
            _innerMaterial.color = Color.white;
            _sphere.GetComponent<Renderer>().material = _innerMaterial;
        }

        SetSortingOrders();
        _isInitialized = true;
    }

    protected void SetInnerSphereTexture(Texture2D texture)
    {
        // Unity's bool conversion of a Material is false when it is null or destroyed.
        if (_innerMaterial)
        {
            _innerMaterial.mainTexture = texture;
        }
    }

    private void SetSortingOrders()
    {
        // Sub-element orders: both text labels 0, border 1, inner sphere 2, icon 3.
        SortingManagerElement itemSortingElement = new SortingManagerElement
        {
            ElementId = _id,
            ElementGameObject = gameObject
        };

        itemSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ButtonDescription"), 0));
        itemSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ButtonSubDescription"), 0));
        itemSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "BorderSphere"), 1));
        itemSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "Sphere"), 2));
        itemSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "Icon"), 3));
        Singleton<SortingManager>.Instance.AddControllerSortingElement(itemSortingElement);
    }

    private void Start()
    {
        _type = ItemType.MediaFile;
    }

    private void Update()
    {
        // Checked each frame; setting the loaded flag before applying the thumbnail makes this run
        // once per Init, since Init clears the flag.
        if (_isInitialized && _vrxFile != null && !_vrxPreviewLoaded && _vrxFile.HasThumb())
        {
            _vrxPreviewLoaded = _vrxFile.HasThumb();
            SetInnerSphereTexture(_vrxFile.GetThumb(true));
        }

        // Keeps the base class's per-frame work running.
        base.Update();
    }
}
