/*
 * Base builder that applies common setup steps to one enrichment held in a CreationObject:
 * parenting, naming, placement, scale, rotation, visibility, size and the room's state machine.
 * The base constructor takes nothing, so subclasses store the CreationObject in their own
 * constructors. Every step silently returns when the object or the part it needs is null.
 * CreationObject bundles the enrichment's GameObject, player, properties and id, and its Guid
 * constructor fills all four from the scene and the Experience registry.
 */
using UnityEngine;
using System;

public class Builder
{

    /// <summary>
    /// Subclasses assign this. While it is null, every step here does nothing and GetEnrichment
    /// returns null.
    /// </summary>
    protected CreationObject _creationObject;

    protected Builder()
    {

    }

    public void SetParent(GameObject parentGameObject)
    {
        if (_creationObject != null
            && _creationObject.EnrichmentGameObject != null && parentGameObject != null)
        {
            // SetParent with only the parent argument keeps the world position, so the object's
            // local position, rotation and scale change to compensate.
            _creationObject.EnrichmentGameObject.transform.SetParent(parentGameObject.transform);
        }

    }

    public void SetStateMachine(Guid roomId)
    {
        if (_creationObject != null
            && _creationObject.EnrichmentId != Guid.Empty && roomId != Guid.Empty)
        {
            // The room is looked up in the same player registry as the enrichment. If that id
            // belongs to something that is not an IRoom, no state machine is wired.
            IRoom Room = Singleton<Experience>.Instance.GetEnrichmentPlayer(roomId) as IRoom;
            IEnrichmentPlayer player = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);

            if (Room != null && player != null)
            {
                StateMachine roomStateMachine = Room.StateMachine;
                player.SetStateMachine(roomStateMachine);
            }
        }

    }

    public void SetName(string name)
    {
        if (_creationObject != null
            && _creationObject.EnrichmentGameObject != null && !string.IsNullOrEmpty(name))
        {
            _creationObject.EnrichmentGameObject.name = name;
        }

    }

    public void Translate(Vector3 vector)
    {
        if (_creationObject != null)
        {

            if (_creationObject.EnrichmentGameObject != null)
            {
                // Moves by the vector relative to the current position, along the object's own
                // axes, so repeated calls add up.
                _creationObject.EnrichmentGameObject.transform.Translate(vector);

            }

        }
    }

    public void Scale(Vector3 vector)
    {
        if (_creationObject != null)
        {

            if (_creationObject.EnrichmentGameObject != null)
            {
                // Sets the local scale outright rather than multiplying it, so calling twice with
                // the same vector has the same result as calling once.
                _creationObject.EnrichmentGameObject.transform.localScale = vector;
            }

        }
    }

    public virtual void Rotate(Quaternion quaternion)
    {
        if (_creationObject != null)
        {

            if (_creationObject.EnrichmentGameObject != null)
            {
                // Assigns an absolute world rotation and replaces any earlier one. The Euler
                // overload below adds to the current rotation instead.
                _creationObject.EnrichmentGameObject.transform.rotation = quaternion;
            }

        }
    }

    public virtual void Rotate(float x = 0f, float y = 0f, float z = 0f)
    {
        if (_creationObject != null)
        {

            if (_creationObject.EnrichmentGameObject != null)
            {
                // Rotates by the given Euler degrees around the local axes, on top of the current
                // rotation. A default of zero leaves that axis unchanged.
                _creationObject.EnrichmentGameObject.transform.Rotate(x, y, z);
            }

        }
    }

    public void SetVisibility(VisibilityMode visible)
    {
        if (_creationObject != null)
        {
            if (_creationObject.EnrichmentGameObject != null)
            {
                // Any mode other than Visible deactivates the object, which also stops its
                // components and children from running.
                if (visible == VisibilityMode.Visible)
                {
                    _creationObject.EnrichmentGameObject.SetActive(true);
                }
                else
                {
                    _creationObject.EnrichmentGameObject.SetActive(false);
                }
            }

        }
    }

    public void SetWidthAndHeight(float width, float height)
    {
        // The id is only checked here, not used, so the size change is skipped for an object built
        // without an id.
        if (_creationObject != null
            && _creationObject.EnrichmentGameObject != null
            && _creationObject.EnrichmentId != Guid.Empty)
        {
            Singleton<GUIHelper>.Instance.SetSizesToRectTransform(_creationObject.EnrichmentGameObject, new Vector2(width, height));
        }

    }

    public IEnrichmentProps GetEnrichment()
    {
        if (_creationObject != null && _creationObject.Enrichment != null)
        {
            return _creationObject.Enrichment;
        }
        return null;
    }

}

/********************************************************************** Class CreationObject **********************************************************************/

public class CreationObject
{
    
    private GameObject _enrichmentGameObject = null;
    private IEnrichmentPlayer _enrichmentPlayer = null;
    private IEnrichmentProps _enrichment = null;

    private Guid _enrichmentId = Guid.Empty;

    public CreationObject()
    {

    }

    public CreationObject(Guid enrichmentId)
    {
        // GameObject.Find matches by name and finds only active objects. The enrichment's object
        // must therefore be active and named with the Guid's default string form; otherwise this
        // stays null and every GameObject step is skipped.
        EnrichmentGameObject = GameObject.Find(enrichmentId.ToString());
        EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(enrichmentId);
        Enrichment = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
        EnrichmentId = enrichmentId;
    }

    public GameObject EnrichmentGameObject
    {
        get { return _enrichmentGameObject; }
        set { _enrichmentGameObject = value; }
    }

    public IEnrichmentPlayer EnrichmentPlayer
    {
        get { return _enrichmentPlayer; }
        set { _enrichmentPlayer = value; }
    }

    public IEnrichmentProps Enrichment
    {
        get { return _enrichment; }
        set { _enrichment = value; }
    }

    public Guid EnrichmentId
    {
        get { return _enrichmentId; }
        set { _enrichmentId = value; }
    }

}
