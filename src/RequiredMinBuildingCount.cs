/// <summary>
/// Requires at least minBuildingsRequired buildings of one type, defaulting to one with the
/// single-argument constructor. IsBuildingMet always passes. ToString shows just the building label
/// for a count of one and appends the count otherwise, such as " (3)".
/// </summary>
public class RequiredMinBuildingCount : Requirement {
  public BuildingType buildingType;
  public int minBuildingsRequired;

  public RequiredMinBuildingCount(BuildingType type) {
    buildingType = type;
    minBuildingsRequired = 1;
  }

  public RequiredMinBuildingCount(BuildingType type, int count) {
    buildingType = type;
    minBuildingsRequired = count;
  }

  override public bool IsMet() {
    return BuildingManager.Instance.NumBuildingsOfType(buildingType) >= minBuildingsRequired;
  }

  override public bool IsBuildingMet(Building b) {
    return true;
  }

  override public string ToString() {
    if (minBuildingsRequired == 1) {
      return TextDisplay.LabelForBuilding(buildingType);
    }
    return TextDisplay.LabelForBuilding(buildingType) + " (" + minBuildingsRequired + ")";
  }
}
