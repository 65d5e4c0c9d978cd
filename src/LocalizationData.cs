using System;
using System.Collections.Generic;

/// <summary>
/// Contents of one strings file (Resources/Strings/strings_&lt;iso&gt;), as JsonUtility reads it: {"Items":[{"Key":..,"Value":..}]}.
/// </summary>
[Serializable]
public class LocalizationData
{
    public List<LocalizationItem> Items;
}
