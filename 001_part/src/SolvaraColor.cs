/*
 * Holds shared color constants and maps elements to a pair of tint colors. GetElementColor1 and
 * GetElementColor2 cast the element to int and index ElementColor1 or ElementColor2, whose entries
 * run Fire, Water, Grass, Light, Dark, so the enum's numeric values must follow that order and
 * stay within 0 to 4.
 */
using UnityEngine;

public static class SolvaraColor
{
    public static Color GetElementColor1(ElementEnum elem)
    {
        // A value outside 0..4 throws IndexOutOfRangeException.
        return ElementColor1[(int)elem];
    }

    public static Color GetElementColor2(ElementEnum elem)
    {
        return ElementColor2[(int)elem];
    }

    public static Color Red = new Color(1f, 0.3f, 0.3f, 1f);
    public static Color Green = new Color(0.3f, 1f, 0.3f, 1f);
    public static Color Blue = new Color(0.3f, 0.3f, 1f, 1f);
    public static Color Yellow = new Color(0.8f, 0.8f, 0f, 1f);
    public static Color Purple = new Color(0f, 0.8f, 0.8f, 1f);
    /// <summary>
    /// The three-argument constructor sets alpha to 1.
    /// </summary>
    public static Color Weakness1 = new Color(0.917f, 1f, 0.411f);
    public static Color Weakness2 = new Color(0.212f, 1f, 1f);
    public static Color Critical1 = new Color(0.917f, 102f, 0.411f, 1f);
    public static Color Critical2 = new Color(0.212f, 1f, 1f, 1f);
    public static Color Reflect1 = new Color(0.412f, 1f, 1f);
    public static Color Reflect2 = new Color(0.212f, 0.51f, 1f);
    public static Color Transparent = new Color(1f, 1f, 1f, 0f);

    public static Color Fire1 = new Color(1f, 0.757f, 0.11f, 1f);
    public static Color Fire2 = new Color(0.902f, 0.31f, 0.082f, 1f);
    public static Color Grass1 = new Color(0.859f, 1f, 0.247f, 1f);
    public static Color Grass2 = new Color(0.576f, 0.922f, 0.337f, 1f);
    public static Color Water1 = new Color(0.769f, 0.91f, 0.93f, 1f);
    public static Color Water2 = new Color(0.169f, 0.827f, 0.965f, 1f);
    public static Color Light1 = new Color(0.953f, 0.973f, 0.78f, 1f);
    public static Color Light2 = new Color(0.95f, 0.965f, 0.529f, 1f);
    public static Color Dark1 = new Color(0.855f, 0.698f, 0.98f, 1f);
    public static Color Dark2 = new Color(0.68f, 0.365f, 0.851f, 1f);


    /// <summary>
    /// Static initializers run top to bottom, so these arrays must stay below the colors they read;
    /// the struct values are copied in, so later reassigning a field such as Fire1 leaves the
    /// arrays unchanged.
    /// </summary>
    public static Color[] PlayersColor = {Red, Green, Yellow, Blue, Purple};
    public static Color[] ElementColor1 = {Fire1, Water1, Grass1, Light1, Dark1};
    public static Color[] ElementColor2 = {Fire2, Water2, Grass2, Light2, Dark2};
}
