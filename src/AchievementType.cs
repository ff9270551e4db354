/// <summary>
/// Platform achievements. None are awarded by the game code, so the enum is empty.
/// </summary>
public enum AchievementType
{
}
