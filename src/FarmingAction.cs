/// <summary>
/// What the farming cursor does to a tile: water or fertilise a farm tile, or plant something.
/// Planting actions are named Plant followed by the item they grow.
/// </summary>
public enum FarmingAction
{
	None,
	ApplyWater,
	ApplyFertilizer,
	PlantGrain,
	PlantCarrot,
	PlantPotato,
	PlantTomato,
	PlantCotton,
	PlantBerries,
	PlantHerb,
	PlantSugar,
	PlantWood,
	PlantApple,
	PlantPear,
	PlantMana
}
