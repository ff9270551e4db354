using System.Collections.Generic;

/// <summary>
/// A recipe template: what it takes, what it makes, how long it takes and what unlocks it. Buildings
/// run copies of it as RecipeInstance. The templates themselves are built by Data.
/// </summary>
public class Recipe
{
	public RecipeType type;
	public RecipeCategory category;
	public ItemList inputs = new ItemList();
	public List<ItemCount> cachedInput = new List<ItemCount>();
	public List<ItemCount> cachedOutput = new List<ItemCount>();
	public HashSet<ItemType> uniqueInputs = new HashSet<ItemType>(new ItemEqualityComparer());
	public float craftingTime;
	// Something outside the building the recipe needs, such as linked ore or nearby water.
	public ItemType externallyRequiredResource = ItemType.None;
	public List<Requirement> requirements = new List<Requirement>();
	public bool isInfiniteResearch;
	public bool isManuallyTriggered;
	public bool enabled = true;
	public bool hideWhenLocked;
	public string overrideLocalizationKey;

	/// <summary>
	/// A copy of the template for this type, to be given other inputs with LoadDynamicInput.
	/// </summary>
	public Recipe(RecipeType type)
	{
		this.type = type;
		Recipe template = Crafting.GetRecipe(type);
		if (template == null) {
			return;
		}
		category = template.category;
		craftingTime = template.craftingTime;
		externallyRequiredResource = template.externallyRequiredResource;
		requirements = template.requirements;
		isInfiniteResearch = template.isInfiniteResearch;
		isManuallyTriggered = template.isManuallyTriggered;
		enabled = template.enabled;
		hideWhenLocked = template.hideWhenLocked;
		overrideLocalizationKey = template.overrideLocalizationKey;
		cachedOutput.AddRange(template.cachedOutput);
		LoadDynamicInput(template.inputs);
	}

	public Recipe(RecipeType type, RecipeCategory category, float craftingTime)
	{
		this.type = type;
		this.category = category;
		this.craftingTime = craftingTime;
	}

	public void LoadDynamicInput(ItemList list)
	{
		inputs = new ItemList();
		inputs.AddList(list);
		cachedInput = inputs.ItemCountList();
		uniqueInputs.Clear();
		uniqueInputs.UnionWith(inputs.items.Keys);
	}

	public void AddOutput(ItemType type, int count)
	{
		cachedOutput.Add(new ItemCount(type, count));
	}

	/// <summary>
	/// Named after the first thing it makes, or by its own key when it makes only effects.
	/// </summary>
	public string GenericLabel()
	{
		if (overrideLocalizationKey == null && cachedOutput.Count > 0 && !Item.IsUtility(cachedOutput[0].itemType)) {
			return TextDisplay.LabelForItem(cachedOutput[0].itemType);
		}
		return TextDisplay.Text("Recipe" + (overrideLocalizationKey ?? type.ToString()));
	}

	public override string ToString()
	{
		return "Recipe " + type + " " + inputs + " > " + Data.PrintedList(cachedOutput);
	}
}
