// Equal to either min - max inclusive
public class RequiredExactBaseLevel : Requirement {
  private bool isRange;
  private int requiredBaseLevel;
  private int maxBaseLevel;

  public RequiredExactBaseLevel(int level) {
    requiredBaseLevel = level;
    // In the single-level form isRange is false, so maxBaseLevel is never read.
    maxBaseLevel = 0;
    isRange = false;
  }

  public RequiredExactBaseLevel(int minLevelInclusive, int maxLevelInclusive) {
    requiredBaseLevel = minLevelInclusive;
    maxBaseLevel = maxLevelInclusive;
    isRange = true;
  }

  override public bool IsMet() {
    // Data.Disabled as the required level makes the requirement fail in both forms.
    if (requiredBaseLevel == Data.Disabled) {
      return false;
    }
    if (isRange) {
      // Inclusive at both ends: 2 to 4 passes for base levels 2, 3 and 4.
      return GameManager.Instance.baseLevel >= requiredBaseLevel &&
	     GameManager.Instance.baseLevel <= maxBaseLevel;
    } else {
      return GameManager.Instance.baseLevel == requiredBaseLevel;
    }
  }

  override public bool IsBuildingMet(Building b) {
    // Only the global base level matters, so per-building checks always pass.
    return true;
  }
}
