/// <summary>
/// Stereo layout of a media source.
/// </summary>
public enum MediaCameraMode
{
    /// <summary>
    /// None is zero, so an unset field means no stereo layout, not Mono.
    /// </summary>
    None,
    Mono,
    SideBySide,
    TopBottom
}
