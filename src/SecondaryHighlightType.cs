// SecondaryHighlightType
using UnityEngine;

/// <summary>
/// None is 0 and the default; HouseIsUnlinked, the last member, is 3.
/// </summary>
public enum SecondaryHighlightType
{
	None,
	LinkPreview,
	ExistingLinkIndicator,
	HouseIsUnlinked
}
