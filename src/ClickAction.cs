/// <summary>
/// Action executed when an enrichment is clicked.
/// </summary>
public enum ClickAction
{
    /// <summary>
    /// None is zero, so a default-initialized ClickAction means no action runs.
    /// </summary>
    None,
    URL
}
