/*
 * Holds localized text in a key-to-string dictionary filled from LocalizationData items and
 * answers lookups, preferring a stored value, then a non-empty fallback, then the empty not-found
 * string.
 */
using System.Collections.Generic;
using UnityEngine;


public class LocalizationDataManager
{
    private Dictionary<string, string> _localizedStrings;

    private string _stringNotFound = string.Empty;

    public LocalizationDataManager()
    {
        _localizedStrings = new Dictionary<string, string>();
    }

    public string StringNotFound
    {
        get { return _stringNotFound; }
    }

    public int DictionarySize
    {
        get
        {
            if (_localizedStrings != null)
            {
                return _localizedStrings.Count;
            }
            // -1 marks a missing dictionary; the constructor always creates one.
            return -1;
        }
    }

    public void AddStrings(LocalizationData localizationData)
    {
        if (_localizedStrings != null && localizationData != null)
        {
            List<LocalizationItem> items = localizationData.Items;
            for (int index = 0; index < items.Count; ++index)
            {
                // Dictionary.Add throws on a null key or on a key already present, including one
                // added by an earlier AddStrings call.
                _localizedStrings.Add(items[index].Key, items[index].Value);
            }
        }

    }

    public string GetString(string key, string fallback = "")
    {
        string value = _stringNotFound;

        if (!string.IsNullOrEmpty(fallback))
        {
            value = fallback;
        }

        // For example, GetString("a", "b") with no "a" stored returns "b"; ContainsKey throws on a
        // null key.
        if (_localizedStrings != null && _localizedStrings.ContainsKey(key))
        {
            value = _localizedStrings[key];
        }
        return value;
    }
}
