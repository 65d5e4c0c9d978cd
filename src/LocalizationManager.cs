/*
 * Gives one shared entry point for localized text. On Awake it loads a JSON text resource named
 * from the saved language setting or the device language, falls back to the English file, and
 * hands the parsed items to a LocalizationDataManager. GetString creates an empty data manager if
 * none exists, so calls made before loading return the fallback or an empty string. Static helpers
 * map Unity's SystemLanguage to a lowercase two-letter code and to a short date format pattern.
 */
using UnityEngine;

public class LocalizationManager : Singleton<LocalizationManager> {
    private LocalizationDataManager _localizationDataManager;
    /// <summary>
    /// Guards InitManager so strings load only once; later calls, even with another fileName, do
    /// nothing.
    /// </summary>
    private bool _isInitialized = false;
    protected LocalizationManager() {}

    /// <summary>
    /// Maps Application.systemLanguage to an uppercase two-letter code and returns it lowercased;
    /// for example, SystemLanguage.German gives "de", while languages with no case here keep the
    /// "EN" default and give "en".
    /// </summary>
    public static string GetSystemLanguageAsISO()
    { 
        SystemLanguage sl = Application.systemLanguage;
        string iso = "EN";
        switch (sl)
        {
        case SystemLanguage.Afrikaans:
            iso = "AF";
            break;
        case SystemLanguage.Arabic:
            iso = "AR";
            break;
        case SystemLanguage.Basque:
            iso = "EU";
            break;
        case SystemLanguage.Belarusian:
            iso = "BY";
            break;
        case SystemLanguage.Bulgarian:
            iso = "BG";
            break;
        case SystemLanguage.Catalan:
            iso = "CA";
            break;
        case SystemLanguage.Chinese:
            iso = "ZH";
            break;
        case SystemLanguage.Czech:
            iso = "CS";
            break;
        case SystemLanguage.Danish:
            iso = "DA";
            break;
        case SystemLanguage.Dutch:
            iso = "NL";
            break;
        case SystemLanguage.English:
            iso = "EN";
            break;
        case SystemLanguage.Estonian:
            iso = "ET";
            break;
        case SystemLanguage.Faroese:
            iso = "FO";
            break;
        case SystemLanguage.Finnish:
            iso = "FI";
            break;
        case SystemLanguage.French:
            iso = "FR";
            break;
        case SystemLanguage.German:
            iso = "DE";
            break;
        case SystemLanguage.Greek:
            iso = "EL";
            break;
        case SystemLanguage.Hebrew:
            iso = "IW";
            break;
        case SystemLanguage.Hungarian:
            iso = "HU";
            break;
        case SystemLanguage.Icelandic:
            iso = "IS";
            break;
        case SystemLanguage.Indonesian:
            iso = "IN";
            break;
        case SystemLanguage.Italian:
            iso = "IT";
            break;
        case SystemLanguage.Japanese:
            iso = "JA";
            break;
        case SystemLanguage.Korean:
            iso = "KO";
            break;
        case SystemLanguage.Latvian:
            iso = "LV";
            break;
        case SystemLanguage.Lithuanian:
            iso = "LT";
            break;
        case SystemLanguage.Norwegian:
            iso = "NO";
            break;
        case SystemLanguage.Polish:
            iso = "PL";
            break;
        case SystemLanguage.Portuguese:
            iso = "PT";
            break;
        case SystemLanguage.Romanian:
            iso = "RO";
            break;
        case SystemLanguage.Russian:
            iso = "RU";
            break;
        case SystemLanguage.SerboCroatian:
            iso = "SH";
            break;
        case SystemLanguage.Slovak:
            iso = "SK";
            break;
        case SystemLanguage.Slovenian:
            iso = "SL";
            break;
        case SystemLanguage.Spanish:
            iso = "ES";
            break;
        case SystemLanguage.Swedish:
            iso = "SV";
            break;
        case SystemLanguage.Thai:
            iso = "TH";
            break;
        case SystemLanguage.Turkish:
            iso = "TR";
            break;
        case SystemLanguage.Ukrainian:
            iso = "UK";
            break;
        case SystemLanguage.Unknown:
            iso = "EN";
            break;
        case SystemLanguage.Vietnamese:
            iso = "VI";
            break;
        default:
            break;
        }
        return iso.ToLower();
    }

    /// <summary>
    /// Returns a .NET date format string: "d" is the standard short-date specifier, so English and
    /// unlisted languages follow the current culture, while French, German and Japanese get a fixed
    /// custom pattern.
    /// </summary>
    public static string GetSystemLanguageShortDateFormatString()
    { 
        SystemLanguage sl = Application.systemLanguage;
        string dateFormat = "d";
        switch (sl)
        {
        case SystemLanguage.English:
            break;
        case SystemLanguage.French:
            dateFormat = "dd/MM/yyyy";
            break;
        case SystemLanguage.German:
            dateFormat = "dd.MM.yyyy";
            break;
        case SystemLanguage.Japanese:
            dateFormat = "yy/MM/dd";
            break;
        default:
            break;
        }
        return dateFormat;
    }
    void Awake () 
    {
        // Awake runs when Unity creates the component, so strings are loaded before other scripts'
        // Start methods look them up.
        InitManager();
    }

    public void InitManager(string fileName = "")
    {
        if (!_isInitialized) {
            if (_localizationDataManager == null) {
                _localizationDataManager = new LocalizationDataManager();
            }

            if(string.IsNullOrEmpty(fileName)) {
                // The device language is passed as the default for the saved setting; on a French
                // device this builds "strings_fr" unless GetSetting returns another value.
                fileName = "strings_" + Singleton<SettingsManager>.Instance.GetSetting("install", "language", GetSystemLanguageAsISO());
            }
            // Resources.Load looks for Strings/<fileName> inside a Resources folder, without a
            // file extension; the as-cast gives null if the asset is missing or is not a
            // TextAsset.
            TextAsset dataAsset = Resources.Load("Strings/" + fileName) as TextAsset;

            /*** If  language not avalaible, fallback to english ***/
            if (dataAsset == null) 
            {
                fileName = "strings_en";
                dataAsset = Resources.Load("Strings/" + fileName) as TextAsset;
            }

            /*** Add strings ***/
            if (dataAsset != null) 
            {
                // JsonUtility fills LocalizationData's serializable fields from the text, and its
                // Items list is then added key by key.
                LocalizationData localizationData = JsonUtility.FromJson<LocalizationData>(dataAsset.text);   
                _localizationDataManager.AddStrings (localizationData);
            }
            // Set even when neither file loaded, so a failed load is not retried and lookups just
            // return their fallbacks.
            _isInitialized = true;
        }
    }

    public string GetString(string key,string fallback = "")
    {
        // Creating an empty manager here lets lookups work before InitManager, which then reuses
        // this instance instead of replacing it.
        if (_localizationDataManager == null) {
            _localizationDataManager = new LocalizationDataManager();
        }
        return _localizationDataManager.GetString (key, fallback);
    }

    public bool IsInitialized()
    {
        return _isInitialized;
    }

    void OnDestroy()
    {
        Debug.Log ("Destroy LocalizationManager");
    }
}
