/*
 * Holds one localization key with its single translated value.
 */
using System;


[Serializable]
public class LocalizationItem {
    public string Key;
    public string Value;
    public string GetValue() {
        return Value;
    }
}
