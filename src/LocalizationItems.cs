/*
 * Wraps an array of key/value localization entries in one serializable container.
 */
using System;


[Serializable]
public class LocalizationItems {
    public LocalizationItem[] items;
    public LocalizationItems() {}
}
