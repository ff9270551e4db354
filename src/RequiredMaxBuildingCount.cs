/// <summary>
/// Caps buildings of one type: IsMet passes while the current count is at most maxBuildingsAllowed,
/// so a max of 1 still passes with one built. IsBuildingMet always passes.
/// </summary>
public class RequiredMaxBuildingCount : Requirement {
  private BuildingType buildingType;
  private int maxBuildingsAllowed;

  public RequiredMaxBuildingCount(BuildingType type, int maxCount) {
    buildingType = type;
    maxBuildingsAllowed = maxCount;
  }

  override public bool IsMet() {
    return BuildingManager.Instance.NumBuildingsOfType(buildingType) <= maxBuildingsAllowed;
  }

  override public bool IsBuildingMet(Building b) {
    return true;
  }
}
