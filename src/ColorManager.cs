/*
 * Holds shared static colours. The progress-bar colours are written in 0..255 channels and
 * converted once through ColorFromRGBA. The preview, water, logic and sensor colours are written
 * directly as 0..1 Color values.
 */
using UnityEngine;

/// <summary>
/// The colours the interface and previews share.
/// </summary>
public static class ColorManager
{
	/// <summary>
	/// These four are computed when the class is first used, with each channel divided by 255; for
	/// example, a channel of 255 becomes 1 and 51 becomes 0.2.
	/// </summary>
	public static Color craftProgressNormal = ColorFromRGBA(88f, 186f, 96f, 255f);
	public static Color craftProgressPenalty = ColorFromRGBA(230f, 178f, 56f, 255f);
	public static Color craftProgressBlocked = ColorFromRGBA(214f, 72f, 60f, 255f);
	public static Color craftProgressFull = ColorFromRGBA(72f, 152f, 220f, 255f);

	/// <summary>
	/// These channels are already in 0..1, and an alpha below 1 makes them partly see-through.
	/// </summary>
	public static Color previewTransparentGreen = new Color(0.2f, 1f, 0.2f, 0.5f);
	public static Color previewTransparentRed = new Color(1f, 0.2f, 0.2f, 0.5f);
	public static Color previewTransparentWhite = new Color(1f, 1f, 1f, 0.5f);
	public static Color waterColor = new Color(0.25f, 0.55f, 1f, 0.6f);

	public static Color logicStartColor = new Color(1f, 0.85f, 0.2f, 1f);
	public static Color logicEndColor = new Color(1f, 0.5f, 0.1f, 1f);
	public static Color logicCreateColor = new Color(0.3f, 1f, 0.3f, 1f);
	public static Color logicDestroyColor = new Color(1f, 0.3f, 0.3f, 1f);
	public static Color logicTransparentOn = new Color(1f, 0.9f, 0.3f, 0.6f);
	public static Color logicTransparentOff = new Color(0.4f, 0.4f, 0.4f, 0.4f);
	public static Color sensorOffsetColor = new Color(0.3f, 0.8f, 1f, 1f);

	/// <summary>
	/// Channels in 0..255, as art tools give them.
	/// </summary>
	public static Color ColorFromRGBA(float r, float g, float b, float a)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}
}
