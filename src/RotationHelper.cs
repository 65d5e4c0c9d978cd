using System;
using UnityEngine;

/// <summary>
/// rotation helper for rotating Container Children together with the background plane
/// => Start
/// =======
/// Init the Rotation Helper from the ContainerClient with parent Game Object and parent Enrichment ID
/// => On Enrichment Added to Container
/// ==============================
/// Call the ChildChanged() Function and it updates the rotation
/// => Rotate Container
/// ===================
/// Call SetSlidersValues function to update parameters
/// => On Rotation Update
/// =====================
/// the rotation is updated in the UpdateRotationHelper and sets the rotation
/// for every child and set the value to the container enrichment model
/// </summary>
public class RotationHelper
{
    private GameObject _containerGameObject = null;
    private GameObject _containerBackgroundGameObject = null;
    private ContainerEnrichment _containerEnrichment = null;
    /// <summary>
    /// Found lazily in ChildChanged; until then UpdateRotationHelper does nothing.
    /// </summary>
    private GameObject _childsContainerGameObject = null;

    private Guid _containerEnrichmentId = Guid.Empty;
    private string _childsContainerName = "ChildContainer";

    // Rotation Helper Values
    private Vector3 _lastRotationValues = Vector3.zero;

    public RotationHelper(GameObject parent, Guid parentEnrichmentId)
    {
        _containerGameObject = parent;
        _containerBackgroundGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_containerGameObject, "ContainerBackground");
        _containerEnrichmentId = parentEnrichmentId;
    }

    /// <summary>
    /// current rotation values: container and childs together
    /// </summary>
    public Quaternion CurrentRotation { get; set; }

    /// <summary>
    /// returns container enrichment
    /// </summary>
    public ContainerEnrichment ContainerEnrichment
    {
        get
        {
            // Looked up once and cached; an empty id always yields null.
            if (_containerEnrichment == null && _containerEnrichmentId != Guid.Empty)
            {
                _containerEnrichment = Singleton<Experience>.Instance.GetEnrichment(_containerEnrichmentId) as ContainerEnrichment;
            }
            return _containerEnrichment;
        }
        set
        {
            _containerEnrichment = value;
        }
    }

    /// <summary>
    /// Updates the RotationHelper
    /// </summary>
    /// <param name="doForce">do rotation force</param>
    public void UpdateRotationHelper(bool doForce = false)
    {
        // Does nothing without doForce or before both the child container and the background have
        // been found.
        if (doForce && _childsContainerGameObject != null && _containerBackgroundGameObject != null)
        {
            // do update rotation only if values where changed
            if (_lastRotationValues.x != CurrentRotation.eulerAngles.x || _lastRotationValues.y != CurrentRotation.eulerAngles.y || _lastRotationValues.z != CurrentRotation.eulerAngles.z)
            {
                // Children and background get the same angles so they turn together.
                _childsContainerGameObject.transform.localEulerAngles = CurrentRotation.eulerAngles;
                _containerBackgroundGameObject.transform.localEulerAngles = CurrentRotation.eulerAngles;

                // Stored before the model is written, so a later call with the same values is
                // skipped.
                _lastRotationValues = CurrentRotation.eulerAngles;
                UpdateRotationForChilds(CurrentRotation);
            }
        }
    }

    /// <summary>
    /// Do Rotation for all children when one or all values in the To Rotattion window are changed
    /// </summary>
    /// <param name="rotationValues">rotation values for Euler Quaternion Rotation</param>
    /// <param name="axis">Rotation axis (x, y or z)</param>
    public void SetSlidersValues(Quaternion rotationValues, string axis = "")
    {
        CurrentRotation = rotationValues;

        // For a named axis only that angle is taken from the input; the others come from the last
        // applied rotation. Any other axis string takes the whole input.
        switch (axis)
        {
            case "x":
                {
                    float pitch = rotationValues.eulerAngles.x;
                    Quaternion direct = Quaternion.Euler(pitch, _lastRotationValues.y, _lastRotationValues.z);
                    Quaternion mirrored = Quaternion.Euler(180f - pitch, _lastRotationValues.y, _lastRotationValues.z);
                    CurrentRotation = Quaternion.Angle(rotationValues, mirrored) < Quaternion.Angle(rotationValues, direct) ? mirrored : direct;
                }
                break;
            case "y":
                CurrentRotation = Quaternion.Euler(_lastRotationValues.x, CurrentRotation.eulerAngles.y, _lastRotationValues.z);
                break;
            case "z":
                CurrentRotation = Quaternion.Euler(_lastRotationValues.x, _lastRotationValues.y, CurrentRotation.eulerAngles.z);
                break;
        }

        UpdateRotationHelper(true);
    }

    /// <summary>
    /// Called when something is changed on the container, that does affect the rotation helper
    /// </summary>
    public void ChildChanged()
    {
        // init rotation vars if empty
        if (_containerGameObject != null && _childsContainerGameObject == null)
        {
            // Searched by name only while not yet found; a missing child keeps the helper from
            // rotating.
            _childsContainerGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_containerGameObject, _childsContainerName);
        }
        UpdateRotationHelper(true);
    }

    // only Text, Picture and Video Enrichments are allowed to be rotatable
    private bool IsChildOfContainerRotatable(GameObject child)
    {
        Player_Enrichment enrichmentPlayer = child.GetComponent<Player_Enrichment>();
        if (enrichmentPlayer != null)
        {
            IEnrichmentProps enrichment = enrichmentPlayer.Enrichment;
            if (enrichment != null)
            {
                return enrichment.Type == MediaType.Text || enrichment.Type == MediaType.Video || enrichment.Type == MediaType.Picture;
            }
        }
        return false;
    }

    // sets the rotation to the container model
    private void UpdateRotationForChilds(Quaternion rotateValues)
    {
        if (ContainerEnrichment == null)
        {
            return;
        }
        // Only the model is updated here; the transforms have already been set by the caller.
        ContainerEnrichment.ChildRotationAngle = rotateValues;
    }
}
