/*
 * Room settings extending container properties: previous and next room ids, the final action and
 * the background media id. It also holds a preview string with its size, the transition, the
 * orientation marker's position and rotation, and a read-only flag.
 */
using System;
using UnityEngine;

public interface IRoomProps : IContainerProps
{
    Guid PreviousRoomID { get; set; }

    Guid NextRoomID { get; set; }

    eFinalRoomAction FinalRoomAction { get; set; }

    Guid BackgroundMediaID { get; set; }

    string PreviewTextureString { get; set; }

    int PreviewWidth { get; set; }

    int PreviewHeight { get; set; }

    TransitionBase.TransitionType TransitionType { get; set; }

    Vector3 OrientationMarkerPosition { get; set; }

    Quaternion OrientationMarkerRotation { get; set; }

    bool ReadOnly { get; set; }
}
