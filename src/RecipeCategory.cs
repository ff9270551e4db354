// RecipeCategory
using UnityEngine;

/// <summary>
/// DefaultItem is 0, so an unset RecipeCategory is DefaultItem; Trigger, the last member, is 7.
/// </summary>
public enum RecipeCategory
{
	DefaultItem,
	Research,
	Upgrade,
	Agent,
	Currency,
	Utility,
	ResearchPurchase,
	Trigger
}
