using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Container of text, picture, audio and video items. It keeps the child list, the background size
/// and the rotate and scale helpers, and it forwards edit commands to the active child.
/// </summary>
public class ContainerViewModel
{

    #region private fields
    private GameObject _container;
    private GameObject _childContainer;
    private GameObject _background;
    private EnrichmentAttributesManager _containerAttributesManager;
    private string _childContainerName = "ChildContainer";
    private System.Guid _containerID = System.Guid.Empty;
    private List<IContainerChildEvent> _childs = new List<IContainerChildEvent>();
    private List<InputItem> _childContrainerInputItems = new List<InputItem>();
    private RotationHelper _rotationHelper;
    private ScaleHelper _scaleHelper;
    private bool _isPlaying;
    private IContainerChildEvent _activeChild;
    #endregion

    #region constructor
    /// <summary>
    /// Creates a new instance of the ContainerViewModel with a given container GameObject.
    /// Extracts game objects etc from the given container.
    /// </summary> 
    /// <param name="containerGameObject">The game object of the container which includes all Enrichments.</param>
    /// <param name="enrichmentId">The ID of the container enrichment</param>
    public ContainerViewModel(GameObject containerGameObject, System.Guid enrichmentId)
    {
        ContainerGameObject = containerGameObject;

        if (ContainerGameObject != null)
        {
            ContainerID = enrichmentId;
            
                // The helpers are created even for a null container; the child lookups only run
                // for a non-null one.
                _childContainer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(ContainerGameObject, _childContainerName);
                BackgroundGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(ContainerGameObject, "ContainerBackground");
        }

        _rotationHelper = new RotationHelper(containerGameObject, enrichmentId);
        _scaleHelper = new ScaleHelper(containerGameObject, enrichmentId);
    }
    #endregion

    #region properties

    /// <summary>
    /// gets or sets the active child of this container
    /// </summary>
    /// <value>The active child.</value>
    public IContainerChildEvent ActiveChild
    {
        get { return _activeChild; }
        set { _activeChild = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is playing.
    /// </summary>
    /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
    public bool IsPlaying
    {
        get { return _isPlaying; }
        set { _isPlaying = value; }
    }

    /// <summary>
    /// Gets or sets the ID of the Container.
    /// </summary>
    /// <value>The container ID.</value>
    public System.Guid ContainerID
    {
        get { return _containerID; }
        set { _containerID = value; }
    }

    /// <summary>
    /// Gets or sets the container GameObject.
    /// </summary>
    /// <value>The container game object.</value>
    public GameObject ContainerGameObject
    {
        get { return _container; }
        private set { _container = value; }
    }

    /// <summary>
    /// Gets or sets the background game object.
    /// </summary>
    /// <value>The background game object.</value>
    public GameObject BackgroundGameObject
    {
        get { return _background; }
        private set { _background = value; }
    }
    #endregion

    #region methods

    /// <summary>
    /// Updates the container view model.
    /// </summary>
    public void UpdateContainerViewModel()
    {
        _rotationHelper.UpdateRotationHelper(false);
        _scaleHelper.UpdateScaleHelper(false);
    }

    /// <summary>
    /// Deactivates all child container input items.
    /// </summary>
    public void DeactivateAllChildContainerInputItems()
    {
        // Input items are collected again on each call, so items added since the last call are
        // included. Items destroyed after a call stay in the list, which is why both loops check
        // for null.
        if(_childContainer != null)
        {
            _childContrainerInputItems.Clear();
            InputItem[] inputItems = _childContainer.GetComponentsInChildren<InputItem>(true);
            foreach (InputItem item in inputItems)
            {
                _childContrainerInputItems.Add(item);
            }
        }

        foreach (InputItem item in _childContrainerInputItems)
        {
            if(item != null)
            {
                item.ActivateCollider(false);
            }
        }
    }

    /// <summary>
    /// Resets all child container input items.
    /// </summary>
    public void ResetAllChildContainerInputItems()
    {
        foreach (InputItem item in _childContrainerInputItems)
        {
            if(item != null)
            {
                item.ActivateCollider(true);
            }
        }
    }

    /// <summary>
    /// Ses the given attributes manager for a contained child
    /// </summary>
    /// <param name="attributeManager">Attribute manager.</param>
    public void SetAttributesManagerForChild(EnrichmentAttributesManager attributeManager)
    {
        _containerAttributesManager = attributeManager;
    }

    /// <summary>
    /// Sets the given rotation values
    /// </summary>
    /// <param name="RotateValues">Rotate values.</param>
    public void SetRotateValues(Quaternion rotateValues, string axis = "")
    {
        _rotationHelper.SetSlidersValues(rotateValues, axis);
    }

    /// <summary>
    /// Gets the rotation values.
    /// </summary>
    /// <returns>The rotate values.</returns>
    public Quaternion GetRotateValues()
    {
        return _rotationHelper.CurrentRotation;
    }

    /// <summary>
    /// Sets the scale.
    /// </summary>
    /// <param name="scaleValues">The scale of the picture as a Vector3</param>
    public void SetScale(Vector3 scaleValues, bool IgnoreAspectRatio = false)
    {
        _scaleHelper.SetScaleValues(scaleValues, IgnoreAspectRatio);
    }

    /// <summary>
    /// Sets the width and height of an enrichment
    /// </summary>
    /// <param name="width">Width of an enrichment</param>
    /// <param name="height">Height of an enrichment</param>
    public void SetWidthAndHeight(float width, float height)
    {
        _scaleHelper.SetWidthAndHeight(width, height);
    }


    /// <summary>
    /// Adds a ContainerChildEvent to the Container.
    /// Children can be Text-, Picture-, Audio- or VideoEvents.
    /// </summary> 
    /// <param name="child">The Container Child to be added</param>
    public void AddContainerChild(GameObject childGameObject, IContainerChildEvent containerChild)
    {        
        _childs.Add(containerChild);

        if (_childContainer != null)
        {
            // Reparenting keeps the world position, because worldPositionStays defaults to true.
            childGameObject.transform.SetParent(_childContainer.transform);
        }

        _rotationHelper.ChildChanged();
        // The scale helper is told about added children, but RemoveContainerChild only tells the
        // rotation helper.
        _scaleHelper.ChildChanged();
    }

    /// <summary>
    /// This method is defined as OnContainerChildRemoved-Delegate and is executed when a child is removed.
    /// </summary>
    /// <param name="child">Child.</param>
    public void RemoveContainerChild(IContainerChildEvent containerChild)
    {     
        _childs.Remove(containerChild);
        _rotationHelper.ChildChanged();
    }

    /// <summary>
    /// Switches the scale drag knobs
    /// </summary>
    /// <param name="sphereButtonParent"></param>
    public void SwitchScale(SphereButton sphereButtonParent)
    {
        _scaleHelper.SetSphereButtonParent(sphereButtonParent);
        // The parent is set before toggling, so the knobs are shown at the current button.
        _scaleHelper.ShowScaleDragKnobs = !_scaleHelper.ShowScaleDragKnobs;
    }

    /// <summary>
    /// Sets the enrichment control position
    /// </summary>
    public void SetEnrichmentControlPosition()
    {
        _scaleHelper.SetEnrichmentControlPosition();
    }

    /// <summary>
    /// Updates the background of the container
    /// </summary>
    public void UpdateBackground()
    {
        if(BackgroundGameObject == null)
        {
            return;
        }

        // The background takes the size of each matching child in turn, so with several children
        // the last one decides.
        List<GameObject> childs = Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_childContainer);

        foreach (GameObject child in childs)
        {
            switch (child.name)
            {
                // These names are the defaults Unity gives instantiated prefab clones; renaming a
                // prefab or an instance stops the resize.
                case "AudioEnrichment(Clone)":
                    // nothing to do with an audio enrichment
                    break;
                case "PictureEnrichment(Clone)":
                    GameObject imageGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(child, "ImagePlane");
                    if (imageGameObject != null)
                    {
                        Vector2 maxChildSize = Singleton<GUIHelper>.Instance.GetSizesFromGameObject(imageGameObject);
                        Singleton<GUIHelper>.Instance.SetSizesToRectTransform(BackgroundGameObject, maxChildSize);
                    }
                    break;
                case "TextEnrichment(Clone)":
                    Vector2 textSize = Singleton<GUIHelper>.Instance.GetSizesFromGameObject(child);
                    // Text size is multiplied by its local scale: 200x50 at scale 0.5 gives a
                    // 100x25 background.
                    textSize.x = textSize.x * child.transform.localScale.x;
                    textSize.y = textSize.y * child.transform.localScale.y; 
                    Singleton<GUIHelper>.Instance.SetSizesToRectTransform(BackgroundGameObject, textSize);
                    break;
                case "VideoEnrichment(Clone)":
                    GameObject video = Singleton<GUIHelper>.Instance.GetChildFromGameObject(child, "ImagePlane");
                    if(video != null)
                    {
                        Vector2 maxVideoSize = Singleton<GUIHelper>.Instance.GetSizesFromGameObject(video);
                        Singleton<GUIHelper>.Instance.SetSizesToRectTransform(BackgroundGameObject, maxVideoSize);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Changes the volume value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void ChangeVolumeValue(float value)
    {
        if(_activeChild != null)
        {
            _activeChild.OnVolumeChangedClicked(value);
        }
    }

    /// <summary>
    /// Changes the value of the background rotation.
    /// </summary>
    /// <param name="value">Value.</param>
    public void ChangeBackgroundRotationValue(float value)
    {
        if (_activeChild != null)
        {
            // NaN as the second value leaves it to the child to decide what happens to it.
            _activeChild.OnBackgroundRotationValueChangedClicked(value, float.NaN);
        }
    }

    /// <summary>
    /// Changes the transperent value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void ChangeTransperentValue(float value)
    {
        if (_activeChild != null)
        {
            _activeChild.OnTransparentValueChangedClicked(value);
        }
    }


    /// <summary>
    /// Changes the background transparent value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void ChangeBackgroundTransparentValue(float value)
    {
        if (_activeChild != null)
        {
            _activeChild.OnContainerBackgroundTransparentValueChangedClicked(value);
        }
    }

    /// <summary>
    /// Changes the background color value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void ChangeBackgroundColorValue(Color value)
    {
        if (_activeChild != null)
        {
            _activeChild.OnContainerBackgroundColorChangedClicked(value);
        }
    }

    /// <summary>
    /// Changes the media path.
    /// </summary>
    public void ChangeMedia()
    {
        // The controller is hidden before the file dialog opens, even when there is no active
        // child.
        Singleton<ControllerManager>.Instance.Hide();

        if (_activeChild != null)
        {
            _activeChild.OnChangeMediaClicked();
        }
    }

    public void OnPlayPauseBtnClicked()
    {
        if (_activeChild != null)
        {
            // IsPlaying is only flipped here, so playback that ends by itself leaves it out of
            // step, and the next click pauses.
            if (IsPlaying)
            {
                _activeChild.OnPauseClicked();
                IsPlaying = false;
            }
            else
            {
                _activeChild.OnPlayClicked();
                IsPlaying = true;
            }
        }
    }
    #endregion
}
