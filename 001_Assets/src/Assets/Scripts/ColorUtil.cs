using System;
using UnityEngine;

/// @brief	Colours as "RRGGBB" hex strings (the form skins and buttons keep them in).
public static class ColorUtil {
	public static Color HexToColor(string hex) {
		hex = hex.TrimStart('#');
		byte r = Convert.ToByte(hex.Substring(0, 2), 16);
		byte g = Convert.ToByte(hex.Substring(2, 2), 16);
		byte b = Convert.ToByte(hex.Substring(4, 2), 16);
		return new Color32(r, g, b, 255);
	}

	public static string ColorToHex(Color32 color) {
		return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	}
}
