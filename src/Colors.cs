/*
 * Holds the controller UI's colours as shared, read-only static values of the engine's Color type,
 * each given as red, green, blue and alpha from 0 to 1.
 */
using UnityEngine;

/// <summary>
/// The colours of the controller UI: backgrounds, icons and the scroll controller.
/// </summary>
public class Colors
{
    /// <summary>
    /// Dark grey at 80% alpha; ScrollControllerBGColor has the same values.
    /// </summary>
    public static readonly Color DefaultBGColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
    public static readonly Color HoverBGColor = new Color(0.35f, 0.35f, 0.35f, 0.9f);
    public static readonly Color PressedBGColor = new Color(0.1f, 0.45f, 0.8f, 0.9f);
    /// <summary>
    /// This colour and TransparentBGColor1 both have zero alpha, so anything drawn with them is
    /// invisible; TransparentBGColor2 is black at half alpha.
    /// </summary>
    public static readonly Color TransparentBGColor = new Color(0f, 0f, 0f, 0f);
    public static readonly Color TransparentBGColor1 = new Color(0f, 0f, 0f, 0f);
    public static readonly Color TransparentBGColor2 = new Color(0f, 0f, 0f, 0.5f);
    /// <summary>
    /// The same opaque blue as PressedIconColor and ScrollControllerFillColor.
    /// </summary>
    public static readonly Color ActiveColor = new Color(0.1f, 0.6f, 1f, 1f);
    public static readonly Color DefaultIconColor = Color.white;
    public static readonly Color PressedIconColor = new Color(0.1f, 0.6f, 1f, 1f);
    /// <summary>
    /// Mid grey at half alpha.
    /// </summary>
    public static readonly Color DisableIconColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    public static readonly Color TransparentIconColor = new Color(1f, 1f, 1f, 0f);
    public static readonly Color SeparatorColor = new Color(1f, 1f, 1f, 0.3f);
    public static readonly Color TooltippColor = new Color(0f, 0f, 0f, 0.7f);
    public static readonly Color ScrollControllerBGColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
    public static readonly Color ScrollControllerFillColor = new Color(0.1f, 0.6f, 1f, 1f);
    public static readonly Color ScrollControllerHandleColor = Color.white;
    /// <summary>
    /// Opaque orange, the only orange in this set.
    /// </summary>
    public static readonly Color ScrollControllerOverheadColor = new Color(1f, 0.4f, 0.1f, 1f);
}
