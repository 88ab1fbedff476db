/*
 * Fixed, fully opaque UI colours, written as 0–255 channel bytes with Color32 and converted
 * implicitly to Color.
 */
using UnityEngine;

/// <summary>
/// The UI's colours.
/// </summary>
public static class Palette
{
	public static readonly Color WHITE = new Color32(255, 255, 255, 255);
	public static readonly Color BLACK = new Color32(0, 0, 0, 255);
	public static readonly Color RG1 = new Color32(128, 128, 128, 255);
	public static readonly Color RG2 = new Color32(255, 198, 0, 255);
}
