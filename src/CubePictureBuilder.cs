/*
 * Builder for a cube of pictures that can mirror one face: it finds the child named after the face
 * and attaches an MPMPScaleFlip set to the requested axis.
 */
using UnityEngine;

public class CubePictureBuilder : Builder {

	public CubePictureBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }

    public virtual void FlipAxis(CubeMapper.eFace face, monoflow.MPMPScaleFlip.Axis axisMode)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
            return;
        GameObject child = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, face.ToString());
        if (child == null)
            return;

        // Each call adds a new component, so flipping the same face twice leaves two flippers on
        // it.
        monoflow.MPMPScaleFlip flipper = child.AddComponent<monoflow.MPMPScaleFlip>();
        flipper.axisMode = axisMode;
    }
}
