/*
 * Models rows of a localization table, where each row has a key and one string column per
 * supported language, and picks the column for a given user language.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalizationMasterRows {
    public LocalizationMasterRow[] items;
    public LocalizationMasterRows() {}
}

[Serializable]
public class LocalizationMasterRow {
    public string Key;
    public string en;
    public string es;
    public string fr;
    public string zhCN;
    public string ru;
    public string pt;
    public string nl;
    public string sv;
    public string de;    

    /// <summary>
    /// Languages not listed in the switch log a warning and fall back to en. A missing translation
    /// returns en prefixed with [X], so an untranslated German cell on a row whose en is "Start"
    /// shows "[X]Start".
    /// </summary>
    public string GetValue(UserLanguage userLanguage) {
        string retVal = null;

        switch (userLanguage) {
            case UserLanguage.Spanish:
                retVal = es;
                break;
            case UserLanguage.SimplifiedChinese:
                retVal = zhCN;
                break;
            case UserLanguage.DefaultEnglish:
                retVal = en;
                break;
            case UserLanguage.French:
                retVal = fr;
                break;
            case UserLanguage.PortugueseEuropean:
                retVal = pt;
                break;
            case UserLanguage.Russian:
                retVal = ru;
                break;
            case UserLanguage.Dutch:
                retVal = nl;
                break;
            case UserLanguage.Swedish:
                retVal = sv;
                break;
            case UserLanguage.German:
                retVal = de;
                break;
            default:
                Debug.LogWarning("! DID NOT SPECIFY LANGUAGE PREFIX FOR USER LANGUAGE " + userLanguage);
                retVal = en;
                break;
        }

        if (retVal == null) {
            retVal = "[X]" + en;
        }

        return retVal;
    }
}
