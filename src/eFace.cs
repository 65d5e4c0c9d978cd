/// <summary>
/// Faces of a cube map.
/// </summary>
public enum eFace
{
    /// <summary>
    /// Values 0 to 5 follow this declaration order; code that indexes face arrays by value depends
    /// on it.
    /// </summary>
    Back,
    Left,
    Front,
    Right,
    Bottom,
    Top
}
