using System;
using System.Collections.Generic;
using UnityEngine;

/// @brief	How a bike and its rider look: the graphic and colours of every part, decals and the number plate.
/// Saved in the public profile as a dictionary: {"parts":{Part:{"id","colors":[hex]}},"decals":[{"part","name"}],
/// "bike class","number plate"}.
public class BikeSkin {
	public static Color32 defaultPrimaryColor {
		get { return new Color32(222, 31, 31, 255); }
	}

	public static Color32 defaultSecondaryBikeColor {
		get { return new Color32(80, 80, 80, 255); }
	}

	public static readonly Color32 defaultFrameColor = new Color32(80, 80, 80, 255);
	public static readonly Color32 defaultSecondaryRiderColor = new Color32(186, 186, 186, 255);

	/// @brief	Primary colours of the skin variations (opponents' bikes); variation 0 is the default skin.
	static readonly Color32[] variationColors = {
		defaultPrimaryColor,
		new Color32(0, 63, 224, 255),
		new Color32(39, 166, 0, 255),
		new Color32(255, 102, 0, 255),
	};

	/// @brief	Decals offered for a part, when the skin has that part.
	static readonly Dictionary<BikePart, string[]> decalNames = new Dictionary<BikePart, string[]> {
		{ BikePart.Bike, new string[] { "stripes", "flames", "checkers" } },
		{ BikePart.Body, new string[] { "stripes", "flames", "checkers" } },
	};

	static readonly BikePart[] bikeParts = {
		BikePart.Bike, BikePart.RearSuspension, BikePart.FrontSuspension,
		BikePart.FrontSuspensionCover, BikePart.RearWheel, BikePart.FrontWheel,
	};

	public const int redbullHelmetId = 1337;

	public string numberPlateText;
	public Dictionary<BikePart, BikeSkinPart> skinParts = new Dictionary<BikePart, BikeSkinPart>();
	public Dictionary<BikePart, BikeSkinPart.Decal[]> availableDecals = new Dictionary<BikePart, BikeSkinPart.Decal[]>();
	int bikeClass;

	public BikeSkinPart head {
		get { return skinParts[BikePart.Head]; }
	}

	public BikeSkin(int bikeClass, int variation) {
		// Variations past the table wrap around; variation 5 takes the colour of variation 1.
		Color32 primary = variationColors[variation % variationColors.Length];
		foreach (BikePart part in Enum.GetValues(typeof(BikePart))) {
			bool rider = !IsBikePart(part);
			// Rider parts always start on graphic 0; bike parts take their class's graphic, -1
			// when the class lacks it.
			int id = rider ? 0 : PartId(part, bikeClass);
			var colors = new List<Color32>();
			for (int i = 0; i < ColorCount(part, id); ++i) {
				colors.Add(DefaultColor(rider, i, primary));
			}
			// A part that takes no colours keeps null rather than an empty list, as ColorCount -1
			// asks.
			skinParts[part] = new BikeSkinPart(id, ColorCount(part, id) < 0 ? null : colors);
		}
		this.bikeClass = bikeClass;
		UpdateAvailableDecals();
	}

	public BikeSkin(BikeSkin other) {
		numberPlateText = other.numberPlateText;
		bikeClass = other.bikeClass;
		foreach (var pair in other.skinParts) {
			skinParts[pair.Key] = new BikeSkinPart(pair.Value);
		}
		foreach (var pair in other.availableDecals) {
			var decals = new BikeSkinPart.Decal[pair.Value.Length];
			for (int i = 0; i < decals.Length; ++i) {
				decals[i] = new BikeSkinPart.Decal(pair.Value[i]);
			}
			availableDecals[pair.Key] = decals;
		}
	}

	public BikeSkin(MutableDictionary dictionary) {
		var parts = (MutableDictionary)dictionary["parts"];
		foreach (BikePart part in Enum.GetValues(typeof(BikePart))) {
			// Parts missing from the saved dictionary get graphic -1 and no colours, so every part
			// always has an entry.
			skinParts[part] = parts != null && parts.HasKey(part.ToString())
				? new BikeSkinPart((MutableDictionary)parts[part.ToString()])
				: new BikeSkinPart(-1, null);
		}
		if (dictionary.HasKey("decals")) {
			var decals = (MutableDictionary.Array)dictionary["decals"];
			for (int i = 0; i < decals.Count; ++i) {
				var decal = (MutableDictionary)decals[i];
				// An unknown part name throws, so a saved skin must only name existing parts.
				var forPart = (BikePart)Enum.Parse(typeof(BikePart), (string)decal["part"]);
				var part = skinParts[forPart];
				var partDecals = new List<BikeSkinPart.Decal>(part.decals);
				partDecals.Add(new BikeSkinPart.Decal(forPart, (string)decal["name"]));
				// Decals are appended, so several saved decals on one part all stay.
				part.decals = partDecals.ToArray();
			}
		}
		bikeClass = dictionary["bike class"].WithDefault<int>(Bike.defaultClass);
		numberPlateText = (string)dictionary["number plate"];
		UpdateAvailableDecals();
	}

	public Dictionary<string, object> ToDictionary() {
		var parts = new Dictionary<string, object>();
		var decals = new List<object>();
		foreach (BikePart part in Enum.GetValues(typeof(BikePart))) {
			parts[part.ToString()] = skinParts[part].ToDictionary();
			foreach (var decal in skinParts[part].decals) {
				decals.Add(new Dictionary<string, object> { { "part", decal.forPart.ToString() }, { "name", decal.name } });
			}
		}
		var dict = new Dictionary<string, object>();
		dict["parts"] = parts;
		dict["decals"] = decals;
		dict["bike class"] = bikeClass;
		// The number plate is written only while the "bikenumbers" item is purchased; without it,
		// it is left out.
		if (numberPlateText != null && MonoSingleton<Purchases>.instance.IsCustomizeItemPurchased("bikenumbers")) {
			dict["number plate"] = numberPlateText;
		}
		return dict;
	}

	/// @brief	Puts the parts of bike (or rider) set @a number of @a partGroup ("bike" or "rider") on, keeping the colours.
	public void ChangeParts(int number, string partGroup) {
		foreach (BikePart part in Enum.GetValues(typeof(BikePart))) {
			if (IsBikePart(part) == (partGroup == "bike")) {
				// Bike parts map the set number through PartId; rider parts use the number as the
				// graphic id itself.
				ReplacePart(part, partGroup == "bike" ? PartId(part, number) : number, partGroup);
			}
		}
		if (partGroup == "bike") {
			// Only a bike set changes the class; a rider set leaves it.
			bikeClass = number;
		}
		// Graphics may have changed to or from -1, which changes which parts offer decals.
		UpdateAvailableDecals();
	}

	/// @brief	Puts graphic @a id of @a partGroup on @a part, keeping the colours the new graphic has room for.
	public void ReplacePart(BikePart part, int id, string partGroup) {
		var skinPart = skinParts[part];
		int count = ColorCount(part, id);
		if (count < 0) {
			skinPart.colors = null;
		} else {
			var colors = skinPart.colors ?? new List<Color32>();
			// New colours build on the part's current primary, so a recoloured bike keeps its hue
			// on a new graphic.
			Color32 primary = colors.Count > 0 ? colors[0] : defaultPrimaryColor;
			while (colors.Count < count) {
				colors.Add(DefaultColor(partGroup == "rider", colors.Count, primary));
			}
			// Drops colours the new graphic has no room for; a Head going from 2 colours to the
			// Red Bull helmet loses its secondary.
			colors.RemoveRange(count, colors.Count - count);
			skinPart.colors = colors;
		}
		if (id < 0) {
			// A missing graphic cannot carry decals, so they are dropped.
			skinPart.decals = new BikeSkinPart.Decal[0];
		}
		skinPart.id = id;
	}

	public BikeSkinPart GetSkinPart(BikePart part) {
		return skinParts[part];
	}

	/// @brief	Colours the rider's parts (@a rider) or the bike's; a null colour is left as it is.
	public void SetColor(bool rider, Color? primary, Color? secondary, Color? tertiary = null) {
		var newColors = new Color?[] { primary, secondary, tertiary };
		foreach (var pair in skinParts) {
			// Skips the other group and parts without colours; the test keeps bike parts only when
			// rider is false.
			if (IsBikePart(pair.Key) == rider || pair.Value.colors == null) {
				continue;
			}
			// Bike bodies take 3 colours, so tertiary reaches them; rider parts take 2, so
			// tertiary is ignored there.
			for (int i = 0; i < newColors.Length && i < pair.Value.colors.Count; ++i) {
				if (newColors[i] != null) {
					pair.Value.colors[i] = newColors[i].Value;
				}
			}
		}
	}

	/// @brief	Takes the colours of @a other's parts, as many as each of this skin's graphics has room for.
	public void CopyColorsFromSkin(BikeSkin other) {
		foreach (var pair in skinParts) {
			BikeSkinPart otherPart;
			if (pair.Value.colors == null || !other.skinParts.TryGetValue(pair.Key, out otherPart) || otherPart.colors == null) {
				continue;
			}
			for (int i = 0; i < pair.Value.colors.Count && i < otherPart.colors.Count; ++i) {
				pair.Value.colors[i] = otherPart.colors[i];
			}
		}
	}

	void UpdateAvailableDecals() {
		availableDecals.Clear();
		foreach (var pair in decalNames) {
			// Parts without a graphic offer no decals.
			if (skinParts[pair.Key].id < 0) {
				continue;
			}
			var decals = new BikeSkinPart.Decal[pair.Value.Length];
			for (int i = 0; i < decals.Length; ++i) {
				decals[i] = new BikeSkinPart.Decal(pair.Key, pair.Value[i]);
			}
			availableDecals[pair.Key] = decals;
		}
	}

	static bool IsBikePart(BikePart part) {
		return Array.IndexOf(bikeParts, part) >= 0;
	}

	/// @brief	The graphic bike class @a bikeClass has for a bike part: the class itself, -1 when it lacks the part.
	static int PartId(BikePart part, int bikeClass) {
		// Classes below 5 have no front suspension cover.
		if (part == BikePart.FrontSuspensionCover && bikeClass < 5) {
			return -1;
		}
		return bikeClass;
	}

	/// @brief	How many colours graphic @a id of @a part takes; -1 when it is not coloured at all.
	static int ColorCount(BikePart part, int id) {
		if (id < 0) {
			return -1;
		}
		switch (part) {
		case BikePart.RearWheel:
		case BikePart.FrontWheel:
			return -1;
		case BikePart.FrontSuspension:
			return 0;
		case BikePart.FrontSuspensionCover:
			return 1;
		case BikePart.Bike:
		case BikePart.RearSuspension:
			return 3;
		case BikePart.Head:
			// The Red Bull helmet takes a single colour.
			return id == redbullHelmetId ? 1 : 2;
		default:
			return 2;
		}
	}

	static Color32 DefaultColor(bool rider, int index, Color32 primary) {
		if (index == 0) {
			return primary;
		}
		if (rider) {
			return defaultSecondaryRiderColor;
		}
		// Bike colour 1 is the secondary, colour 2 the frame.
		return index == 1 ? defaultSecondaryBikeColor : defaultFrameColor;
	}
}
