/*
 * Stereoscopic variant of VideoBuilder that works on the "EnrichmentVideoLeftSphere" and
 * "EnrichmentVideoRightSphere" children. SetMaterial copies the left sphere's material onto the
 * right sphere and passes it to the player, so one material serves both eyes. FlipAxis and
 * SwitchMpmpVrSetup apply to each sphere, the latter with a separate mode per eye. Rotate sets
 * both spheres to the orientation stored on the enrichment. Each method does nothing unless both
 * sphere children exist.
 */
using monoflow;
using UnityEngine;

public class StereoscopicVideoBuilder : VideoBuilder
{
    public StereoscopicVideoBuilder(CreationObject creationObject) : base(creationObject)
    {
        
    }

    public override void SetMaterial()
    {
        // Compared with the picture version, this also requires a non-empty enrichment ID before
        // touching the material.
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.EnrichmentId == System.Guid.Empty)
        {
            return;
        }

        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // The left sphere's material is the single source shared with the right sphere and the
        // player.
        Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(leftPlayer);
        
        if (material == null)
        {
            return;
        }

        Singleton<GUIHelper>.Instance.SetMaterialToGameObject(rightPlayer, material);
        this.SetMaterialToPlayer(material);
    }
    
    /// <summary>
    /// Adds the given flip axis component to both (left and right) videos.
    /// </summary>
    public override void FlipAxis(MPMPScaleFlip.Axis axisMode)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // A new flip is added to each sphere on every call, both with the same axis mode.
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

        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // Each eye gets its own mode, so the left and right spheres can be configured differently.
        Singleton<GUIHelper>.Instance.SwitchMpmpVrSetup(leftPlayer, leftSphereMode);
        Singleton<GUIHelper>.Instance.SwitchMpmpVrSetup(rightPlayer, rightSphereMode);
    }

    public override void Rotate(Quaternion quaternion)
    {
        // Enrichment must be present because the orientation is read from it.
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.Enrichment == null)
        {
            return;
        }

        GameObject leftPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoLeftSphere");
        GameObject rightPlayer = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "EnrichmentVideoRightSphere");

        if (leftPlayer == null || rightPlayer == null)
        {
            return;
        }

        // This sets world rotation, not local rotation, so a parent's rotation does not add to it.
        // Both eyes get the identical orientation.
        leftPlayer.transform.rotation = _creationObject.Enrichment.Orientation;
        rightPlayer.transform.rotation = _creationObject.Enrichment.Orientation;
    }
}
