/// <summary>
/// Requirement on a building's upgrade level for one recipe type. IsBuildingMet passes when
/// LevelOfUpgrade lies within minLevel to maxLevel inclusive; for example, min 0 and max 0 admit
/// only unupgraded buildings. IsMet always passes.
/// </summary>
public class RequiredBuildingLevel : Requirement {
  public int minLevel;
  public int maxLevel;
  public RecipeType upgradeRecipeType;

  override public bool IsMet() {
    return true;
  }

  // Upgrades are zero based - 0 means not upgraded at all.
  override public bool IsBuildingMet(Building b) {
    int level = b.LevelOfUpgrade(upgradeRecipeType);
    return level >= minLevel && level <= maxLevel;
  }

  public RequiredBuildingLevel(RecipeType upgradeType, int min, int max) {
    upgradeRecipeType = upgradeType;
    minLevel = min;
    maxLevel = max;
  }
}
