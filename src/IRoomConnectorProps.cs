/*
 * Links a containing room to a connected room, with color, auto-path and transition type.
 */
using System;
using UnityEngine;

public interface IRoomConnectorProps
{
    Guid ConnectedRoomId { get; set; }

    Guid ContainingRoomId { get; set; }

    Color Color { get; set; }

    bool AutoPath { get; set; }

    TransitionBase.TransitionType TransitionType { get; set; }
}
