/*
 * Helpers that destroy a GameObject's children, reverse a string through ReverseStr.Reverse, and
 * turn a hex colour string into a Color.
 */
using UnityEngine;
using System.Globalization;

public static class Utils
{
    public static void DestroyChildren(GameObject go)
    {
        // Destroy is deferred to the end of the frame, so the children stay under go until then.
        foreach (Transform t in go.transform)
        {
            Object.Destroy(t.gameObject);
        }
    }

    public static string ReverseString(string s)
    {
        return ReverseStr.Reverse(s);
    }

    /// <summary>
    /// Reads "#RRGGBB" or "RRGGBB", with an optional alpha pair after them. An empty value gives
    /// white.
    /// </summary>
    public static Color hexToColor(string hex)
    {
        if (string.IsNullOrEmpty(hex))
            return Color.white;
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        // Alpha is read only when eight or more digits remain, else it is 255; "FF800080" gives
        // red 1, green and alpha 128/255, blue 0.
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
