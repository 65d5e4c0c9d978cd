using System;

/// <summary>
/// One localized string of a strings file.
/// </summary>
[Serializable]
public class LocalizationItem
{
    public string Key;
    public string Value;
}
