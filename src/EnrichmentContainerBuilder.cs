/*
 * Wraps a container enrichment's GameObject and manages its background. The constructor looks up
 * the "ChildContainer" and "ContainerBackground" children once, and every later method works on
 * those two cached objects. The background can be hidden, tinted, scaled, or sized from the
 * sub-container's children, and it turns together with the sub-container. If the CreationObject or
 * its GameObject is null, both children stay null and each method returns without doing anything.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnrichmentContainerBuilder : Builder
{
    private GameObject _subContainerGameObject;
    private GameObject _backgroundColorGameObject;

    public EnrichmentContainerBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;

        // Returning here leaves SubContainer and BackgroundColorGameObject null, which makes every
        // later call a no-op.
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        SubContainer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "ChildContainer");
        this.BackgroundColorGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "ContainerBackground");
    }

    public GameObject SubContainer
    {
        get
        {
            return _subContainerGameObject;
        }

        private set
        {
            _subContainerGameObject = value;
        }
    }

    public GameObject BackgroundColorGameObject
    {
        get
        {
            return _backgroundColorGameObject;
        }

        set
        {
            _backgroundColorGameObject = value;
        }
    }

    public void HideBackgroundColor()
    {
        // Unlike SetBackgroundScale, this also needs _creationObject to be non-null, even though
        // only the background object is touched.
        if (_creationObject == null || this.BackgroundColorGameObject == null)
        {
            return;
        }

        Singleton<GUIHelper>.Instance.HideGameObject(this.BackgroundColorGameObject);
    }

    public void SetBackgroundColor(Color color)
    {
        if (_creationObject == null || this.BackgroundColorGameObject == null)
        {
            return;
        }

        Singleton<GUIHelper>.Instance.SetColorToImageGameObject(this.BackgroundColorGameObject, color);
    }

    public void SetBackgroundWidthHeight()
    {
        if (this.SubContainer == null || this.BackgroundColorGameObject == null)
        {
            return;
        }

        // The direct children of the sub-container are the only input to the size calculation.
        List<GameObject> childs = Singleton<GUIHelper>.Instance.GetChildsFromGameObject(this.SubContainer);

        if (childs == null)
        {
            return;
        }

        // hasButton starts true and only ever turns false, so it stays true when the sub-container
        // has no child with a Player_Text.
        bool hasButton = true;
        Vector3 size = Vector3.zero;

        // Each child overwrites size, so only the last child that is not skipped decides the
        // result. Example: child A has a Player_Text, measures 100x50 and has scale 0.5; child B
        // has no text and scale (2,2,2). A sets hasButton to false and size to (50,25,…), then B
        // replaces size with (2,2,2). The final result is hasButton false and size (2,2,2).
        foreach (GameObject child in childs)
        {
            // A child is skipped when its name matches the background's name, which leaves the
            // background out if it sits inside the sub-container.
            if (child.name != this.BackgroundColorGameObject.name)
            {
                if (child.GetComponentInChildren<Player_Text>() != null)
                {
                    hasButton = false;
                    // Text-bearing children give their measured size, multiplied per axis by the
                    // child's own local scale.
                    size = (Vector3)Singleton<GUIHelper>.Instance.GetSizesFromGameObject(child);
                    size.x *= child.transform.localScale.x;
                    size.y *= child.transform.localScale.y;
                    size.z *= child.transform.localScale.z;
                }
                else
                {
                    // Children without a Player_Text give their raw local scale instead of a
                    // measured size.
                    size.x = child.transform.localScale.x;
                    size.y = child.transform.localScale.y;
                    size.z = child.transform.localScale.z;
                }
            }
        }

        // With an empty child list, GUIHelper receives hasButton true and a zero size.
        Singleton<GUIHelper>.Instance.CalculateAndSetGameObjectSizes(hasButton, size, this.BackgroundColorGameObject);
    }

    public void SetBackgroundScale(Vector3 newScale)
    {
        if (this.BackgroundColorGameObject == null)
        {
            return;
        }

        this.BackgroundColorGameObject.transform.localScale = newScale;
    }

    public void SetSubContainerOrientation(Quaternion rotation)
    {
        if (this.SubContainer == null || this.BackgroundColorGameObject == null)
        {
            return;
        }

        // The same local rotation goes to both objects so the background stays lined up with the
        // content it backs.
        this.SubContainer.transform.localRotation = rotation;
        this.BackgroundColorGameObject.transform.localRotation = rotation;
    }
}
