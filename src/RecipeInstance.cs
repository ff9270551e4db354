/*
 * Holds the per-use state of a crafting recipe built from a Recipe template: input and output item
 * lists, a progress fraction from 0 to 1 and a cached production rate. Create copies the
 * template's cached inputs and outputs and computes the rate. Work then arrives through
 * ApplyWorkUnits, which scales it by that rate and marks the recipe Complete once progress reaches
 * 1. ResetToBaseState rewinds it for another cycle, reloading items from the template unless
 * ingredients are preserved, and announces item changes through onChangedDelegate via
 * OnItemsChanged.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RecipeInstance : ScriptableObject {

  public delegate void OnChanged();

  public Recipe recipeTemplate;
  public RecipeType type;
  public RecipeCategory category;
  public ProductionState productionState;
  public List<ItemCount> inputs;
  public List<ItemCount> outputs;
  public float baselineProductionTime;
  /// <summary>
  /// Only applied for recipes whose template requires nearby fishing tiles. It defaults to 0, so
  /// such a recipe has rate 0 until this is set and CalculateProductionSpeed runs again.
  /// </summary>
  public float baselineModifier;
  public float baselineProductionRate;
  public float currentProductionTime;
  public float progress;
  public OnChanged onChangedDelegate;
  public bool consumesPower;
  public bool preserveIngredients;
  public ItemType missingPowerElement;
  public float bonusProductionSpeed = 0f;

  [System.NonSerialized]
  public bool cancelRestart;

  public static RecipeInstance Create(Recipe r) {
    if (r == null) {
      Debug.LogError("Null recipe template");
      return null;
    }
    RecipeInstance instance = ScriptableObject.CreateInstance<RecipeInstance>();
    instance.AssignTemplate(r);
    instance.inputs = new List<ItemCount>();
    instance.outputs = new List<ItemCount>();
    // The items are added to fresh lists, so later Clear or Add calls on inputs and outputs leave
    // the template's cached lists untouched.
    instance.inputs.AddRange(r.cachedInput);
    instance.outputs.AddRange(r.cachedOutput);
    instance.progress = 0f;
    instance.productionState = ProductionState.None;
    instance.CalculateProductionSpeed();
    return instance;
  }

  public void ClearInstanceItems() {
    inputs.Clear();
    outputs.Clear();
  }

  public void AssignTemplate(Recipe r) {
    recipeTemplate = r;
    type = r.type;
    category = r.category;
    // When true, ResetToBaseState keeps the current inputs and outputs instead of reloading them
    // from the template.
    preserveIngredients = r.type == RecipeType.OmniTempleConsumeRequestedItems || r.isInfiniteResearch;
    consumesPower = false;
    // consumesPower ends up true if any input matches the linkable mana power filter. It stays
    // false for an empty input list.
    foreach (ItemCount ic in r.cachedInput) {
      if (Item.MatchesFilter(ic.itemType, ItemType.FilterLinkableManaPower)) {
	consumesPower = true;
      }
    }
  }

  public void ResetToBaseState() {
      cancelRestart = false;
      productionState = ProductionState.None;
      progress = 0f;
      CalculateProductionSpeed();
    if (!preserveIngredients) {
      ClearInstanceItems();
      inputs.AddRange(recipeTemplate.cachedInput);
      outputs.AddRange(recipeTemplate.cachedOutput);
      OnItemsChanged();
    }
  }

  public void OnItemsChanged() {
    if (onChangedDelegate != null) {
      onChangedDelegate();
    }
  }

  public override string ToString() {
    return $"Rec: {type} {Data.PrintedList<ItemCount>(inputs)} {Data.PrintedList<ItemCount>(outputs)} {progress}";
  }

  // How much capacity does this recipe have to take on work before it is completed
  public float WorkUnitCapacityRemaining() {
    // A rate of 0 means no template or no crafting time, and the raw remaining fraction is
    // returned. Otherwise, with craftingTime 4 (rate 0.25) and progress 0.25, the capacity is 0.75
    // / 0.25 = 3 work units.
    if (baselineProductionRate <= 0f) {
      return (1f - progress);
    } else {
      return (1f - progress) / baselineProductionRate;
    }
  }

  public void ApplyWorkUnits(float amount) {
    // Progress is not clamped, so it can pass 1.0. With rate 0.25, four units of 1 reach exactly
    // 1.0 and set Complete. At rate 0, work never advances progress.
    progress += amount * baselineProductionRate;
    if (progress >= 1.0f) {
      productionState = ProductionState.Complete;
    }
  }

  // This sets and caches the recipe's production rate
  // Additional circumstances controlled from outside the recipe could then impact this final rate
  public void CalculateProductionSpeed() {
    if (recipeTemplate == null) {
      baselineProductionTime = 0f;
      baselineProductionRate = 0f;
      return;
    }

    // Example: craftingTime 2 gives rate 0.5, and a bonusProductionSpeed of 0.5 raises it to 0.75.
    // currentProductionTime is then 1 / 0.75, about 1.33.
    baselineProductionTime = recipeTemplate.craftingTime;

    // production of 0 would result in division by 0 and infinite production
    // which would be a lot of work up units..instead with 0, production is effectively disabled
    if (baselineProductionTime <= 0f) {
      baselineProductionRate = 0f;
    } else {
      baselineProductionRate = 1f / baselineProductionTime;
      if (recipeTemplate.externallyRequiredResource == ItemType.UtilityNearbyFishingTiles) {
	baselineProductionRate *= baselineModifier;
      }
      if (bonusProductionSpeed > 0f) {
	baselineProductionRate *= 1f + bonusProductionSpeed;
      }
    }

    // currentProductionTime is the effective duration after modifiers, whereas
    // baselineProductionTime keeps the template's raw crafting time.
    if (baselineProductionRate > 0f) {
      currentProductionTime = (1f / baselineProductionRate);
    } else {
      currentProductionTime = 0f;
    }
  }

  public void LoadDynamicInput(ItemList list) {
    // Only inputs are replaced, and this does not call OnItemsChanged, so listeners are not
    // notified by this method.
    inputs.Clear();
    foreach (KeyValuePair<ItemType, int> kvp in list.items) {
      inputs.Add(new ItemCount(kvp.Key, kvp.Value));
    }
  }

  public string PrintedInputs() {
    return Data.PrintedList<ItemCount>(inputs);
  }
}
