/// <summary>
/// Resolution categories, with None ahead of SD, HD and UHD.
/// </summary>
public enum MediaResolutionCategory
{
    None,
    SD,
    HD,
    UHD
}
