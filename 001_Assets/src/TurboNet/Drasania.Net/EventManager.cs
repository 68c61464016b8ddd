/*
 * Keeps one CachedEvent for each event id asked for, plus one for the current event, and loads the
 * events' files from disk into textures and UIAtlas objects. The files of an event live in a
 * folder named after its id under directory, and the cached JSON sits next to that folder as
 * id.json. Textures are cached by file path and atlases by event id, so each is loaded once until
 * DiscardAllTextures or ClearOldCachedEvents drops it. An atlas is built only when every file of
 * the event is on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// The jam's sponsor events: the current one and those of other rounds, their files on disk and the
	/// atlases and textures loaded from them.
	/// </summary>
	public class EventManager
	{
		internal static String directory { get { return Paths.Combine (Paths.DocumentsPath, "Events"); } }

		internal readonly TNRequestHandler requestHandler;
		/// <summary>
		/// Filled on first request by GetEvent; the current event is kept apart, in
		/// cachedCurrentEvent.
		/// </summary>
		readonly Dictionary<String, CachedEvent> events = new Dictionary<String, CachedEvent> ();
		readonly Dictionary<String, UIAtlas> atlases = new Dictionary<String, UIAtlas> ();
		/// <summary>
		/// Keyed by full file path, so files with the same name in two events do not collide.
		/// </summary>
		readonly Dictionary<String, Texture2D> textures = new Dictionary<String, Texture2D> ();

		public EventManager (TNRequestHandler requestHandler)
		{
			this.requestHandler = requestHandler;
			// A null id asks the server for the current event, which is cached as current.json.
			cachedCurrentEvent = new CachedEvent (this, null);
		}

		public CachedEvent cachedCurrentEvent { get; private set; }

		public Boolean hasCurrentEvent {
			// An empty answer (exists false) counts as no current event.
			get { return cachedCurrentEvent.HasItem () && cachedCurrentEvent.Get ().exists; }
		}

		internal static String GetFilePath (Event evnt, String name)
		{
			// For example, the file "atlas" of event "e1" is at directory/e1/atlas.
			return Paths.Combine (directory, Paths.RemoveInvalidCharacters (evnt.id), Paths.RemoveInvalidCharacters (name));
		}

		public CachedEvent GetEvent (String eventId)
		{
			return events.GetOrAdd (eventId, () => new CachedEvent (this, eventId));
		}

		/// <summary>True when the event exists and all its files are on disk.</summary>
		public Boolean IsAllEventDataLoaded (Event evnt)
		{
			if (evnt == null || !evnt.exists) {
				return false;
			}
			// An event that lists no files counts as fully loaded.
			foreach (var name in evnt.files.Keys) {
				if (!File.Exists (GetFilePath (evnt, name))) {
					return false;
				}
			}
			return true;
		}

		public UIAtlas GetAtlas (Event evnt)
		{
			// Every file of the event must be on disk, not just the atlas.
			if (!IsAllEventDataLoaded (evnt) || !evnt.files.ContainsKey (Event.atlasFile)) {
				return null;
			}
			UIAtlas atlas;
			if (!atlases.TryGetValue (evnt.id, out atlas)) {
				var atlasObject = new GameObject ("EventAtlas " + evnt.id);
				// The atlas object outlives scene loads; only DiscardAllTextures and
				// ClearOldCachedEvents destroy it.
				UnityEngine.Object.DontDestroyOnLoad (atlasObject);
				atlas = atlasObject.AddComponent<UIAtlas> ();
				atlas.spriteMaterial = new Material (Shader.Find ("Unlit/Transparent Colored"));
				atlas.spriteMaterial.mainTexture = GetTexture (evnt, Event.atlasFile);
				atlases [evnt.id] = atlas;
			}
			return atlas;
		}

		public UIAtlas GetCurrentAtlas ()
		{
			return GetAtlas (cachedCurrentEvent.Get ());
		}

		public Texture2D GetTexture (Event evnt, String name)
		{
			if (evnt == null || !evnt.exists || !evnt.files.ContainsKey (name)) {
				return null;
			}
			var path = GetFilePath (evnt, name);
			Texture2D texture;
			// A missing file gives null and is not cached, so a later call tries again. LoadImage
			// replaces the 2x2 starting size with the image's own size.
			if (!textures.TryGetValue (path, out texture) && File.Exists (path)) {
				texture = new Texture2D (2, 2);
				texture.LoadImage (File.ReadAllBytes (path));
				textures [path] = texture;
			}
			return texture;
		}

		/// <summary>Frees the loaded atlases and textures; they load again from disk when asked for.</summary>
		public void DiscardAllTextures ()
		{
			foreach (var atlas in atlases.Values) {
				UnityEngine.Object.Destroy (atlas.gameObject);
			}
			atlases.Clear ();
			textures.Clear ();
		}

		/// <summary>Forgets the events of other rounds (but keep), their atlases, textures and files.</summary>
		public void ClearOldCachedEvents (CachedEvent keep)
		{
			var current = cachedCurrentEvent.Get ();
			// Loops over a copy, because events.Remove runs inside the loop.
			foreach (var cachedEvent in new List<CachedEvent> (events.Values)) {
				var evnt = cachedEvent.Get ();
				// Skips the event to keep, entries with nothing cached or an empty event, and the
				// current event even when it was also fetched under its own id.
				if (cachedEvent == keep || evnt == null || !evnt.exists || current != null && evnt.id == current.id) {
					continue;
				}
				// Removed under the event's own id, which is the key GetEvent used when asked for
				// that id.
				events.Remove (evnt.id);
				UIAtlas atlas;
				if (atlases.TryGetValue (evnt.id, out atlas)) {
					UnityEngine.Object.Destroy (atlas.gameObject);
					atlases.Remove (evnt.id);
				}
				foreach (var name in evnt.files.Keys) {
					textures.Remove (GetFilePath (evnt, name));
				}
				var eventDirectory = Paths.Combine (directory, Paths.RemoveInvalidCharacters (evnt.id));
				if (Directory.Exists (eventDirectory)) {
					Directory.Delete (eventDirectory, true);
				}
				// Deletes the event's folder of files together with its cached JSON.
				File.Delete (GetCachePath (evnt.id));
			}
		}

		internal static String GetCachePath (String eventId)
		{
			// A null id maps to "current.json", the same file cachedCurrentEvent uses.
			return Paths.Combine (directory, Paths.RemoveInvalidCharacters (eventId ?? "current") + ".json");
		}
	}
}
