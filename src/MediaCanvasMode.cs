/// <summary>
/// Projection surface used to display a media source.
/// </summary>
public enum MediaCanvasMode
{
    /// <summary>
    /// None is zero, so a default value selects no projection surface at all.
    /// </summary>
    None,
    Flat,
    Hemisphere,
    Sphere
}
