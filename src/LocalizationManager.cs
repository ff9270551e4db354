using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Loads the localization rows (Resources/Localization/Localization: one row per key with a column
/// per language) on Awake and answers lookups in the current language and in English. English is in
/// use until LoadCurrentLanguage reads the language preference. A key without a row gives null, so
/// TextDisplay can fall back to its built-in text.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	public static LocalizationManager Instance;

	public UserLanguage currentLanguage;
	public CultureInfo cultureInfo = CultureInfo.InvariantCulture;

	private Dictionary<string, LocalizationMasterRow> rows = new Dictionary<string, LocalizationMasterRow>();

	void Awake()
	{
		Instance = this;
		TextAsset rowsAsset = Resources.Load<TextAsset>("Localization/Localization");
		foreach (LocalizationMasterRow row in JsonUtility.FromJson<LocalizationMasterRows>(rowsAsset.text).items)
		{
			rows[row.Key] = row;
		}
		LoadLanguage(UserLanguage.DefaultEnglish);
	}

	public void LoadCurrentLanguage()
	{
		LoadLanguage(LanguageForCode(Preferences.ValueForKey(Preferences.PrefInterfaceKeyLanguage)));
	}

	private void LoadLanguage(UserLanguage language)
	{
		currentLanguage = language;
		try
		{
			cultureInfo = CultureInfo.GetCultureInfo(LanguageCode(language));
		}
		catch (CultureNotFoundException)
		{
			// Without culture data (invariant globalization) numbers are formatted the invariant way.
			cultureInfo = CultureInfo.InvariantCulture;
		}
		Debug.Log("Language: " + language + ", " + rows.Count + " localization rows");
	}

	/// <summary>
	/// A row without a translation gives its English text marked "[X]".
	/// </summary>
	public static string LocalizedValueForKey(string key)
	{
		LocalizationMasterRow row;
		if (Instance == null || !Instance.rows.TryGetValue(key, out row))
		{
			return null;
		}
		return row.GetValue(Instance.currentLanguage);
	}

	public static string EnglishValueForKey(string key)
	{
		LocalizationMasterRow row;
		if (Instance == null || !Instance.rows.TryGetValue(key, out row))
		{
			return null;
		}
		return row.en;
	}

	public static bool HasLocalizedValueForKey(string key)
	{
		return LocalizedValueForKey(key) != null;
	}

	/// <summary>
	/// Case-insensitive search in the current language's culture, as typed into a search field.
	/// </summary>
	public static bool Contains(string text, string searchText)
	{
		CultureInfo culture = Instance != null ? Instance.cultureInfo : CultureInfo.InvariantCulture;
		return culture.CompareInfo.IndexOf(text, searchText, CompareOptions.IgnoreCase) >= 0;
	}

	public static string LanguageCode(UserLanguage language)
	{
		switch (language)
		{
			case UserLanguage.Spanish: return Preferences.PrefInterfaceOptionLanguageSpanish;
			case UserLanguage.French: return Preferences.PrefInterfaceOptionLanguageFrench;
			case UserLanguage.German: return Preferences.PrefInterfaceOptionLanguageGerman;
			case UserLanguage.PortugueseEuropean: return Preferences.PrefInterfaceOptionLanguagePortugueseEuropean;
			case UserLanguage.Russian: return Preferences.PrefInterfaceOptionLanguageRussian;
			case UserLanguage.SimplifiedChinese: return Preferences.PrefInterfaceOptionLanguageSimplifiedChinese;
			case UserLanguage.Dutch: return Preferences.PrefInterfaceOptionLanguageDutch;
			case UserLanguage.Swedish: return Preferences.PrefInterfaceOptionLanguageSwedish;
			default: return Preferences.PrefInterfaceOptionLanguageDefaultEnglish;
		}
	}

	/// <summary>
	/// A code without a language of its own (none, unknown, or one not translated) gives English.
	/// </summary>
	public static UserLanguage LanguageForCode(string code)
	{
		foreach (UserLanguage language in System.Enum.GetValues(typeof(UserLanguage)))
		{
			if (LanguageCode(language) == code)
			{
				return language;
			}
		}
		return UserLanguage.DefaultEnglish;
	}
}
