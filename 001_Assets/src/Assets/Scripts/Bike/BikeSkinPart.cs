using System.Collections.Generic;
using UnityEngine;

/// @brief	One part of a bike skin: which graphic (id, -1 when the bike has no such part), its colours and decals.
public class BikeSkinPart {
	/// @brief	A decal that can be put on a part.
	public class Decal {
		public BikePart forPart;
		public string name;

		public Decal(BikePart forPart, string name) {
			this.forPart = forPart;
			this.name = name;
		}

		public Decal(Decal other) : this(other.forPart, other.name) {
		}
	}

	public int id;
	/// @brief	Primary, secondary, ... colour; null for parts that are not coloured.
	public List<Color32> colors;
	public Decal[] decals = new Decal[0];

	public BikeSkinPart(int id, List<Color32> colors) {
		this.id = id;
		this.colors = colors;
	}

	public BikeSkinPart(BikeSkinPart other) {
		id = other.id;
		colors = other.colors != null ? new List<Color32>(other.colors) : null;
		decals = new Decal[other.decals.Length];
		for (int i = 0; i < decals.Length; ++i) {
			decals[i] = new Decal(other.decals[i]);
		}
	}

	public BikeSkinPart(MutableDictionary dictionary) {
		id = (int)dictionary["id"];
		if (dictionary.HasKey("colors")) {
			colors = new List<Color32>();
			var hexColors = (MutableDictionary.Array)dictionary["colors"];
			for (int i = 0; i < hexColors.Count; ++i) {
				colors.Add(ColorUtil.HexToColor((string)hexColors[i]));
			}
		}
	}

	public Dictionary<string, object> ToDictionary() {
		var dict = new Dictionary<string, object>();
		dict["id"] = id;
		if (colors != null) {
			var hexColors = new List<object>();
			foreach (var color in colors) {
				hexColors.Add(ColorUtil.ColorToHex(color));
			}
			dict["colors"] = hexColors;
		}
		return dict;
	}
}
