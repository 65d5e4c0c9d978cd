/*
 * Stereoscopic variant of PictureBuilder that works on the "EnrichmentPictureLeftSphere" and
 * "EnrichmentPictureRightSphere" children. SetMaterial gives both eyes and the player one shared
 * material. FlipAxis adds a flip component to each sphere, and SwitchMpmpVrSetup sets each eye's
 * VR mode separately. Every method returns without changes unless both children are found.
 */
using monoflow;
using UnityEngine;

public class StereoscopicPictureBuilder : PictureBuilder
{
    public StereoscopicPictureBuilder(CreationObject creationObject) : base(creationObject)
    {

    }

    public override void SetMaterial()
    {
        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentPictureLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentPictureRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // The left sphere's material is the single source; the right sphere and the player receive
        // that same material.
        Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(leftPlayer);

        if (material == null)
        {
            return;
        }

        Singleton<GUIHelper>.Instance.SetMaterialToGameObject(rightPlayer, material);
        this.SetMaterialToPlayer(material);
    }
    
    /// <summary>
    /// Adds the given flip axis component to both (left and right) pictures.
    /// </summary>
    public override void FlipAxis(MPMPScaleFlip.Axis axisMode)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentPictureLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentPictureRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // Both spheres get a new flip with the same axis mode so the eyes stay mirrored alike.
        // Repeated calls keep adding components.
        MPMPScaleFlip leftFlip = leftPlayer.AddComponent<MPMPScaleFlip>();
        leftFlip.axisMode = axisMode;

        MPMPScaleFlip rightFlip = rightPlayer.AddComponent<MPMPScaleFlip>();
        rightFlip.axisMode = axisMode;
    }

    public void SwitchMpmpVrSetup(VRVideoMode leftSphereMode, VRVideoMode rightSphereMode)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentPictureLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentPictureRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // The two modes are independent, so each eye can be given a different VRVideoMode.
        Singleton<GUIHelper>.Instance.SwitchMpmpVrSetup(leftPlayer, leftSphereMode);
        Singleton<GUIHelper>.Instance.SwitchMpmpVrSetup(rightPlayer, rightSphereMode);
    }
}
