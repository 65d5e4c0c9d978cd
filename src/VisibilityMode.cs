/// <summary>
/// Visibility states: disabled, visible, invisible and minimized.
/// </summary>
public enum VisibilityMode
{
    Disabled,
    Visible,
    InVisible,
    Minimized
}
