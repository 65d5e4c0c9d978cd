/// <summary>
/// Action executed when the playback of a room has finished.
/// </summary>
public enum eFinalRoomAction
{
    /// <summary>
    /// ActionStop is zero, so a room with no explicit setting stops when its playback finishes.
    /// </summary>
    ActionStop,
    ActionLoop,
    ActionNextRoom
}
