/// <summary>
/// Languages as enum values; DefaultEnglish is first, so it is the zero value.
/// </summary>
public enum UserLanguage
{
	DefaultEnglish,
	Spanish,
	French,
	German,
	PortugueseEuropean,
	Russian,
	SimplifiedChinese,
	Dutch,
	Swedish
}
