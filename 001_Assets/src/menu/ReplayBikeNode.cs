using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The drawn bike of a replay (or a menu): one sprite per skin part under spriteParent, all drawn with
/// spriteMaterial, plus the number plate; UpdateGraphics puts the sprites where a frame says.
/// </summary>
public class ReplayBikeNode
{
	public Material spriteMaterial;

	public Transform spriteParent;

	/// <summary>Wheel rotation, radians.</summary>
	public float rearWheelAngle;
	public float frontWheelAngle;

	bool showRider;
	BikePoseFrame lastFrame;
	Material plateMaterial;
	GameObject plate;
	string plateText;
	Dictionary<BikePart, Transform> sprites = new Dictionary<BikePart, Transform>();

	public ReplayBikeNode(Transform parent, BikeSkin skin, bool showRider)
	{
		this.showRider = showRider;
		spriteMaterial = new Material(Shader.Find("Sprites/Default"));
		var go = new GameObject("Sprites");
		go.layer = parent.gameObject.layer;
		spriteParent = go.transform;
		spriteParent.parent = parent;
		spriteParent.localPosition = Vector3.zero;
		spriteParent.localScale = Vector3.one;
		LoadSkin(skin, false);
	}

	/// <summary>
	/// Makes the sprites of the skin's parts (the rider's only if shown); replace drops the sprites of the skin shown before.
	/// </summary>
	public void LoadSkin(BikeSkin skin, bool replace)
	{
		if (replace)
		{
			foreach (Transform sprite in sprites.Values)
				Object.Destroy(sprite.gameObject);
			sprites.Clear();
			Object.Destroy(plate);
			if (plateText != null)
				MonoSingleton<PlateRenderManager>.instance.CannotCareLessAboutPlate(plateText);
		}

		foreach (KeyValuePair<BikePart, BikeSkinPart> pair in skin.skinParts)
		{
			bool riderPart = pair.Key >= BikePart.Head;
			if (pair.Value.id < 0 || (riderPart && !showRider))
				continue;

			var go = new GameObject(pair.Key.ToString());
			go.layer = spriteParent.gameObject.layer;
			go.transform.parent = spriteParent;
			go.AddComponent<MeshFilter>().mesh = new Mesh { name = (riderPart ? "rider" : "bike") + pair.Value.id + "_" + pair.Key };
			go.AddComponent<MeshRenderer>().sharedMaterial = spriteMaterial;
			sprites[pair.Key] = go.transform;
		}

		plateText = skin.numberPlateText ?? string.Empty;
		plateMaterial = new Material(spriteMaterial);
		plateMaterial.mainTexture = MonoSingleton<PlateRenderManager>.instance.GetPlate(plateText);
		plate = new GameObject("NumberPlate");
		plate.layer = spriteParent.gameObject.layer;
		plate.transform.parent = sprites.ContainsKey(BikePart.FrontSuspension) ? sprites[BikePart.FrontSuspension] : spriteParent;
		plate.transform.localPosition = Vector3.zero;
		plate.AddComponent<MeshRenderer>().sharedMaterial = plateMaterial;

		if (lastFrame != null)
			UpdateGraphics(lastFrame);
	}

	public void SetRenderQueue(int renderQueue)
	{
		spriteMaterial.renderQueue = renderQueue;
		plateMaterial.renderQueue = renderQueue + 1;
	}

	/// <summary>Puts every sprite where the frame has its part; the wheels turn by the wheel angles.</summary>
	public void UpdateGraphics(BikePoseFrame frame)
	{
		lastFrame = frame;
		foreach (KeyValuePair<BikePart, Transform> pair in sprites)
		{
			Vector3 pose;
			if (!frame.parts.TryGetValue(pair.Key, out pose))
				continue;

			float angle = pose.z;
			if (pair.Key == BikePart.RearWheel)
				angle = rearWheelAngle * Mathf.Rad2Deg;
			else if (pair.Key == BikePart.FrontWheel)
				angle = frontWheelAngle * Mathf.Rad2Deg;

			pair.Value.localPosition = new Vector3(pose.x, pose.y, 0);
			pair.Value.localRotation = Quaternion.Euler(0, 0, angle);
		}
	}

	/// <summary>Turns the wheels as fast as the last frame says they spin.</summary>
	public void Update()
	{
		if (lastFrame == null)
			return;
		rearWheelAngle += lastFrame.rearWheel.angVel * Time.deltaTime;
		frontWheelAngle += lastFrame.frontWheel.angVel * Time.deltaTime;
	}
}
