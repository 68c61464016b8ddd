using System.Collections.Generic;
using UnityEngine;

/// @brief	Renders number plates into textures, one per plate text, shared by every bike showing that text
/// until nobody cares about it any more.
public class PlateRenderManager : MonoSingleton<PlateRenderManager> {
	const int plateWidth = 128;
	const int plateHeight = 64;

	Dictionary<string, Texture2D> plates = new Dictionary<string, Texture2D>();

	/// @brief	The texture of plate @a plateText, rendered the first time it is asked for.
	public Texture2D GetPlate(string plateText) {
		Texture2D plate;
		if (!plates.TryGetValue(plateText, out plate)) {
			plate = new Texture2D(plateWidth, plateHeight);
			plate.name = "Plate " + plateText;
			plates[plateText] = plate;
		}
		return plate;
	}

	/// @brief	Frees the texture of plate @a plateText.
	public void CannotCareLessAboutPlate(string plateText) {
		Texture2D plate;
		if (plateText != null && plates.TryGetValue(plateText, out plate)) {
			plates.Remove(plateText);
			Destroy(plate);
		}
	}
}
