/*
 * Converts colours channel by channel between Unity's Color and the model's Color. Both kinds
 * format as "#RRGGBB", or as "#RRGGBBAA" when alpha is asked for, by going through the model
 * colour.
 */
using System.Collections.Generic;
using System.Linq;

using GameColor = TheNeighbourhood.GameModel.Color;

/// <summary>
/// Conversions between Unity's colours and the model's
/// </summary>
public static class ColorUtils
{
    public static GameColor UnityToModelColor(UnityEngine.Color color)
    {
        return new GameColor(color.r, color.g, color.b, color.a);
    }

    public static List<GameColor> UnityToModelColors(IEnumerable<UnityEngine.Color> colors)
    {
        return colors.Select(c => UnityToModelColor(c)).ToList();
    }

    /// <summary>
    /// An extension method, so a model colour can be converted with color.ModelToUnityColor().
    /// </summary>
    public static UnityEngine.Color ModelToUnityColor(this GameColor color)
    {
        return new UnityEngine.Color(color.r, color.g, color.b, color.a);
    }

    public static string HexString(UnityEngine.Color color, bool alpha = false)
    {
        return HexString(UnityToModelColor(color), alpha);
    }

    public static string HexString(GameColor color, bool alpha = false)
    {
        string hex = "#" + Byte(color.r) + Byte(color.g) + Byte(color.b);
        return alpha ? hex + Byte(color.a) : hex;
    }

    private static string Byte(float channel)
    {
        // The channel is clamped to 0–1, scaled to 0–255, rounded and written as two uppercase hex
        // digits: the default green team colour (0.42, 0.75, 0.27) gives 107.1, 191.25 and 68.85,
        // which round to 107, 191 and 69, so "#6BBF45".
        return ((int)System.Math.Round(System.Math.Clamp(channel, 0f, 1f) * 255)).ToString("X2");
    }
}
