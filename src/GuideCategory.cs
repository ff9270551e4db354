/// <summary>
/// Topics of the guide; labels come from the "GuideCategory" localization keys.
/// </summary>
public enum GuideCategory
{
}
