/*
 * Keeps colored sign markers for each track. It loads them from a JSON file named after the
 * track's board id, spawns an NGUI sprite for each one under this object, and records every added
 * annotation in a list that SaveAnnotations writes back out. Callbacks given when a sign is added
 * decide whether a press or click deletes it: returning true drops the annotation from the list,
 * so the next save leaves it out. Start loads the current track's file, and the object destroys
 * itself when a file it read yields nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Annotations : MonoBehaviour
{
	public enum AnnotationType
	{
		Green = 1,
		Blue,
		Red
	}

	public class TrackAnnotation
	{
		public TrackAnnotation(AnnotationType signType, Vector3 position)
		{
			this.signType = signType;
			this.position = position;
		}

		public AnnotationType signType { get; private set; }

		public Vector3 position { get; private set; }

		public static TrackAnnotation Create(MutableDictionary dict)
		{
			// Sign types are stored by enum name, so the string Red parses back to
			// AnnotationType.Red.
			AnnotationType signType = (AnnotationType)Enum.Parse(typeof(AnnotationType), (string)dict["signType"]);
			float x = (float)dict["x"];
			float y = (float)dict["y"];
			// Only x and y are stored, so a loaded position always has z = 0.
			Vector3 position = new Vector3(x, y);
			return new TrackAnnotation(signType, position);
		}

		/// <summary>
		/// This is the inverse of Create: it writes the enum name plus x and y, so a save-and-load
		/// round trip loses z.
		/// </summary>
		public static explicit operator MutableDictionary(TrackAnnotation annotation)
		{
			MutableDictionary mutableDictionary = new MutableDictionary();
			mutableDictionary["signType"] = annotation.signType.ToString();
			mutableDictionary["x"] = annotation.position.x;
			mutableDictionary["y"] = annotation.position.y;
			return mutableDictionary;
		}
	}

	[SerializeField]
	private UIAtlas signAtlas;

	private List<TrackAnnotation> annotations = new List<TrackAnnotation>();

	private string pathSaveDirectory
	{
		get
		{
			// Directory.CreateDirectory does nothing when the folder already exists, so each
			// access makes sure the folder is there before a save.
			string directory = Path.Combine(Paths.DocumentsPath, "Annotations");
			Directory.CreateDirectory(directory);
			return directory;
		}
	}

	private void Start()
	{
		// Loads only when a GameSystem instance exists, using that instance's current track.
		if (MonoSingleton<GameSystem>.hasInstance)
		{
			this.LoadAnnotations(MonoSingleton<GameSystem>.instance.currentTrackDescriptor, null);
			UIPanel panel = GetComponent<UIPanel>();
			if (panel != null)
			{
				// This still runs if LoadAnnotations just called Destroy, because Unity destroys
				// objects at the end of the frame.
				panel.widgetsAreStatic = true;
			}
		}
	}

	public GameObject AddAnnotation(AnnotationType signType, Vector3 position, Func<AnnotationSign, bool> onPress = null, Func<AnnotationSign, bool> onClick = null)
	{
		return this.AddAnnotation(new TrackAnnotation(signType, position), onPress, onClick);
	}

	private GameObject AddAnnotation(TrackAnnotation annotation, Func<AnnotationSign, bool> onPress = null, Func<AnnotationSign, bool> onClick = null)
	{
		GameObject sign = null;
		string spriteName = null;
		// A value outside the three enum members leaves spriteName null, so no sprite is made, but
		// the annotation is still added to the list.
		switch (annotation.signType)
		{
		case AnnotationType.Green:
			spriteName = "green";
			break;
		case AnnotationType.Blue:
			spriteName = "blue";
			break;
		case AnnotationType.Red:
			spriteName = "red";
			break;
		}
		if (spriteName != null)
		{
			UISprite sprite = NGUITools.AddSprite(gameObject, this.signAtlas, spriteName);
			sign = sprite.gameObject;
			GameObjectTools.AddChild(transform, sign.transform);
			sign.transform.position = annotation.position;
		}
		this.annotations.Add(annotation);
		// The collider and AnnotationSign are added only when a callback is given, so plain signs
		// never receive input.
		if (onPress != null || onClick != null)
		{
			NGUITools.AddWidgetCollider(sign);
			AnnotationSign annotationSign = sign.AddComponent<AnnotationSign>();
			if (onPress != null)
			{
				// Each handler captures this annotation. When the callback returns true, the
				// annotation leaves the saved list, but this code does not remove the sprite.
				annotationSign.onPress += delegate(AnnotationSign o)
				{
					if (onPress(o))
					{
						this.annotations.Remove(annotation);
					}
				};
			}
			if (onClick != null)
			{
				annotationSign.onClick += delegate(AnnotationSign o)
				{
					if (onClick(o))
					{
						this.annotations.Remove(annotation);
					}
				};
			}
		}
		return sign;
	}

	private void AddAnnotations(List<TrackAnnotation> annotations, Func<AnnotationSign, bool> onPress)
	{
		foreach (TrackAnnotation annotation in annotations)
		{
			// Loaded annotations get only the press callback, and no click handler is attached on
			// this path.
			this.AddAnnotation(annotation, onPress, null);
		}
	}

	private string GetFilename(TrackDescriptor trackDesc)
	{
		if (trackDesc.boardId.id == null)
		{
			return null;
		}
		// The file name is the board id with invalid path characters removed, plus .json, inside
		// the Annotations folder.
		return Path.Combine(this.pathSaveDirectory, Paths.RemoveInvalidCharacters(trackDesc.boardId.id) + ".json");
	}

	public void LoadAnnotations(TrackDescriptor trackDesc, Func<AnnotationSign, bool> onPress = null)
	{
		List<TrackAnnotation> loaded = new List<TrackAnnotation>();
		// A null board id returns before the Destroy below, leaving the object alive with no
		// signs.
		if (trackDesc.boardId.id == null)
		{
			return;
		}
		try
		{
			string filename = this.GetFilename(trackDesc);
			if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
			{
				// Returning here also exits the method, so a missing file does not destroy the
				// object either.
				return;
			}
			MutableDictionary mutableDictionary = new MutableDictionary(filename);
			MutableDictionary.Array array = (MutableDictionary.Array)mutableDictionary["annotations"];
			for (int i = 0; i < array.Count; i++)
			{
				// Each entry has its own try, so a malformed entry is logged and skipped while the
				// rest still load.
				try
				{
					MutableDictionary dict = (MutableDictionary)array[i];
					loaded.Add(TrackAnnotation.Create(dict));
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		// Reached only after the file was read or the outer try threw. Zero valid entries destroys
		// this object.
		if (loaded.Count > 0)
		{
			this.AddAnnotations(loaded, onPress);
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	public void SaveAnnotations(TrackDescriptor trackDesc)
	{
		try
		{
			string filename = this.GetFilename(trackDesc);
			MutableDictionary mutableDictionary = new MutableDictionary();
			MutableDictionary.Array array = new MutableDictionary.Array();
			// Writes the live list, so annotations added since loading are saved and ones dropped
			// by callbacks are not.
			foreach (TrackAnnotation annotation in this.annotations)
			{
				array.Add((MutableDictionary)annotation);
			}
			mutableDictionary["annotations"] = array;
			mutableDictionary.SaveToFile(filename);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
