/// <summary>
/// Requires the global base level to be at least requiredLevel, always failing when that equals
/// Data.Disabled. Levels are stored zero-based but displayed one higher, so requiredLevel 2 shows
/// as Base Level 3.
/// </summary>
public class RequiredMinBaseLevel : Requirement {
  public int requiredLevel;

  public RequiredMinBaseLevel(int level) {
    requiredLevel = level;
  }

  override public bool IsMet() {
    if (requiredLevel == Data.Disabled) {
      return false;
    }
    return GameManager.Instance.baseLevel >= requiredLevel;
  }

  override public bool IsBuildingMet(Building b) {
    return true;
  }

  override public string ToString() {
    return "Base Level " + (requiredLevel + 1);
  }

  public string DisplayedLevel() {
    return TextDisplay.LocalizedNumber(requiredLevel+1);
  }

}
