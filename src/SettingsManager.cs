/*
 * Keeps string settings in memory as category-to-name-to-value maps and persists them as XML under
 * the persistent data path. Awake sets both file paths and loads once: the user file first, then
 * an install file beside the game data, whose entries replace user entries with the same key.
 * Loading goes through SetSetting, so install values are also written back into the user file.
 * Category and setting names are lower-cased on every access, so lookups ignore case. Each
 * non-temporary set and each delete rewrites the whole user file from memory.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;

public class SettingsManager : Singleton<SettingsManager>
{
    /// <summary>
    /// Outer key is the lower-cased category and inner key the lower-cased setting name; values are
    /// kept as raw strings.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _Settings = new Dictionary<string, Dictionary<string, string>>();

    private string _filePath;

    private string _instSettingsFilePath;

    /// <summary>
    /// A missing setting and a stored empty string both count as absent, so a stored "" with
    /// default "1" yields "1".
    /// </summary>
    public string GetSetting(string category, string name, string defaultValue)
    {
        string value = GetSetting(category, name);

        if (string.IsNullOrEmpty(value))
        {
            value = defaultValue;
        }

        return value;
    }

    /// <summary>
    /// Returns string.Empty rather than null for an unknown category or name, so a missing entry
    /// and an empty value look the same; a null argument throws at ToLower.
    /// </summary>
    public string GetSetting(string category, string name)
    {
        name = name.ToLower();
        category = category.ToLower();

        if (_Settings.ContainsKey(category))
            if (_Settings[category] != null)
                if (_Settings[category].ContainsKey(name))
                    return _Settings[category][name];

        return string.Empty;
    }

    /// <summary>
    /// Saves even when nothing was removed; an emptied category stays in memory and is still
    /// written as an empty category element.
    /// </summary>
    public void DeleteSetting(string category, string name)
    {
        name = name.ToLower();
        category = category.ToLower();

        if (_Settings.ContainsKey(category))
        {
            _Settings[category].Remove(name);
        }

        SaveSettings();
    }

    /// <summary>
    /// With isTemporary true the change lives only in memory until a later non-temporary set or a
    /// delete saves everything.
    /// </summary>
    public void SetSetting(string category, string name, string value, bool isTemporary = false)
    {
        name = name.ToLower();
        category = category.ToLower();

        if (!_Settings.ContainsKey(category))
        {
            _Settings.Add(category, new Dictionary<string, string>());
        }

        if (_Settings.ContainsKey(category))
        {
            if (!_Settings[category].ContainsKey(name))
                _Settings[category].Add(name, value);
            else
                _Settings[category][name] = value;
        }
        if (!isTemporary)
        {
            SaveSettings();
        }
    }

    private void LoadSettings()
    {
        // Loads only while nothing is in memory; the user file is read before the install file so
        // install values win on duplicate keys.
        if (_Settings.Count == 0)
        {            
            this.AddSettingsFromXml(_filePath);
            this.AddSettingsFromXml(_instSettingsFilePath);
        }
    }

    /// <summary>
    /// Any exception from a missing, unreadable or malformed file is swallowed, keeping the
    /// settings added so far. Because each setting goes through SetSetting with isTemporary false,
    /// the user file is rewritten once per loaded setting.
    /// </summary>
    private void AddSettingsFromXml(string Path)
    {
        try
        {
            bool fileExists = File.Exists(Path);
            if (fileExists)
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver means external resources referenced by the XML are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(Path);
                // Expected shape is categories, then category elements with a name attribute, then
                // setting elements whose inner text is the value; elements without a name
                // attribute are skipped.
                XmlNodeList categoryList = doc.GetElementsByTagName("categories");
                
                foreach (XmlElement categories in categoryList)
                {
                    XmlNodeList nameList = categories.GetElementsByTagName("category");
                    foreach (XmlElement category in nameList)
                    {
                        if (category.HasAttribute("name"))
                        {
                            string catName = category.GetAttribute("name");
                            XmlNodeList settingsList = category.GetElementsByTagName("setting");
                            foreach (XmlElement setting in settingsList)
                            {
                                if (setting.HasAttribute("name"))
                                {
                                    string name = setting.GetAttribute("name");
                                    string value = setting.InnerText;
                                    SetSetting(catName, name, value);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch
        {
        }
    }

    private void SaveSettings()
    {
        XmlDocument doc = new XmlDocument();

        XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
        // The new document has no root yet, so root is null and InsertBefore appends the
        // declaration as the first node.
        XmlElement root = doc.DocumentElement;
        doc.InsertBefore(xmlDeclaration, root);

        XmlElement xmlCategories = doc.CreateElement(string.Empty, "categories", string.Empty);
        doc.AppendChild(xmlCategories);

        foreach (string categoryName in _Settings.Keys)
        {
            XmlElement xmlCategory = doc.CreateElement(string.Empty, "category", string.Empty);
            xmlCategory.SetAttribute("name", categoryName);
            xmlCategories.AppendChild(xmlCategory);

            foreach (string settingName in _Settings[categoryName].Keys)
            {
                XmlElement xmlSetting = doc.CreateElement(string.Empty, "setting", string.Empty);
                xmlSetting.SetAttribute("name", settingName);
                xmlSetting.InnerText = _Settings[categoryName][settingName];
                xmlCategory.AppendChild(xmlSetting);
            }
        }

        // Overwrites the file completely; an I/O failure here is not caught and reaches the caller
        // of SetSetting or DeleteSetting.
        doc.Save(_filePath);
    }

    // Use this for initialization
    void Awake()
    {
        // Both paths must be set before LoadSettings; SaveSettings writes only the user file,
        // never install.xml.
        _filePath = Application.persistentDataPath + "/settings.xml";
        _instSettingsFilePath = Application.dataPath + "/install.xml";
        this.LoadSettings();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
