/*
 * Downloads Facebook or Twitter profile pictures through a queue that Download fills and Poll
 * drains, starting new requests only while fewer than two are in flight. A request is served from
 * an in-memory cache of up to 50 textures, from a saved PNG if that file is less than two days
 * old, or from the network. Freshly downloaded pictures are written back to disk. Poll must be
 * called repeatedly, because both starting and completing requests happen inside it, and so do the
 * callbacks. SetPicture shows a texture in place of a sprite on the same object.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Drasania.Net;

public class ProfilePictureDownloader : Pollable {
	
	/// <summary>
	/// One pending picture fetch. Its WWW stays null until a URL is known, which for Twitter is
	/// only after the user lookup returns.
	/// </summary>
	private class Request {
		public Action<Texture2D> onSuccess;
		public Action<string> onFailed;
		public string facebookId;
		public string twitterId;
		public WWW www;
		
		public Request(string facebookId, string twitterId, Action<Texture2D> onSuccess, Action<string> onFailed) {
			this.facebookId = facebookId;
			this.twitterId = twitterId;
			this.onSuccess = onSuccess;
			this.onFailed = onFailed;
		}

		public bool isDownloadingLocalFile {
			get {
				return www != null && www.url.StartsWith("file://");
			}
		}

		public string GetId() {
			// Facebook wins when both IDs are set. The prefix keeps IDs from the two networks
			// apart in cache keys and file names, and null means neither ID exists.
			return facebookId != null? "fb" + facebookId : twitterId != null? "tw" + twitterId : null;
		}
		
		public void DownloadPicture(string url) {
			www = new WWW(url);
		}
		
		public string GetPicturePath() {
			return Path.GetFullPath(Path.Combine(Paths.SocialPicturesPath, GetId() + ".png"));
		}
	}
	
	/// <summary>
	/// Two days in seconds, the maximum age of a saved picture before it is downloaded again.
	/// </summary>
	private static readonly float timeLimitOnStorageCache = (float)TimeSpan.FromDays(2).TotalSeconds;
	/// <summary>
	/// Shared by all downloader instances. Insertion order is kept, so the entry at index 0 is the
	/// oldest and is the one evicted.
	/// </summary>
	private static List<KeyValuePair<string, Texture2D>> cachedPictures = new List<KeyValuePair<string, Texture2D>>();
	private static readonly int maxCachedPics = 50;

	private int maxSimultaneousRequests = 2;
	private Queue<Request> waitingRequests = new Queue<Request>();
	private List<Request> ongoingRequests = new List<Request>();

	private TwitterRequestHandler twitterRequests = new TwitterRequestHandler();

	public void Download(Profile profile, Action<Texture2D> onSuccess, Action<string> onFailed = null) {
		Download(profile.facebookId, profile.twitterId, onSuccess, onFailed);
	}
	
	public void Download(string facebookId, string twitterId, Action<Texture2D> onSuccess, Action<string> onFailed = null) {
		Request request = new Request(facebookId, twitterId, onSuccess, onFailed);
		waitingRequests.Enqueue(request);
	}

	private bool IsPictureUpToDate(string localPath) {
		return File.Exists(localPath) && TimeUtil.IsUpToDate(DateTime.Now, File.GetLastWriteTime(localPath), timeLimitOnStorageCache);
	}

	/// <summary>
	/// Returns a texture directly only when the disk copy is fresh and the picture is also in
	/// memory. Otherwise it starts a WWW (network or local file) and returns null, so Poll treats
	/// the request as ongoing.
	/// </summary>
	private Texture2D FetchFacebookPicture(Request request) {
		string pictureId = request.GetId();
		string pictureLocalPath = request.GetPicturePath();

		if (IsPictureUpToDate(pictureLocalPath) == false) {
			int pictureWidth, pictureHeight;
			GetPictureSize(out pictureWidth, out pictureHeight);
			request.DownloadPicture(FBGraphRequestHandler.graphUrl + request.facebookId + "/picture?width=" + pictureWidth + "&height=" + pictureHeight);
		} else {
			KeyValuePair<string, Texture2D> cachedPic = cachedPictures.Find(cached => cached.Key == pictureId);
			// Find returns a default pair (null key and null value) when nothing matches, and that
			// is how a cache miss is detected here.
			if (cachedPic.Equals(new KeyValuePair<string, Texture2D>()) == true) {
				request.DownloadPicture("file://" + pictureLocalPath);
			} else {
				return cachedPic.Value;
			}
		}
		return null;
	}

	private void GetPictureSize(out int width, out int height) {
		if (Platform.device.wantedQuality == DeviceQuality.hd) {
			width = 180;
			height = 180;
		} else if (Platform.device.wantedQuality == DeviceQuality.normal) {
			width = 130;
			height = 130;
		} else {
			width = 90;
			height = 90;
		}
	}
	
	private Texture2D FetchTwitterPicture(Request request) {
		string pictureId = request.GetId();
		string pictureLocalPath = request.GetPicturePath();

		if (IsPictureUpToDate(pictureLocalPath) == false) {
			// The Twitter picture URL is only known after a users/show lookup, so the download
			// starts inside its callback. Until then the request has no WWW and PollRequest skips
			// it.
			twitterRequests.SendRequest(HTTPRequestHandler.Method.GET,
			                            "users/show.json?user_id=" + request.twitterId,
			                            null,
			                            delegate(bool success, IDictionary<string, object> dictionary, IList<object> list, string error, int? errorCode) {
				if (success == true && dictionary != null) {
					String profile_image_url = null;
					try {
						profile_image_url = dictionary.GetRequiredValue<string>("profile_image_url");
					} catch (Exception e) {
						Debug.LogException(e);
						RequestFailed(request, e.ToString());
						return;
					}
					request.DownloadPicture(profile_image_url);
				} else {
					RequestFailed(request, error);
				}
			});
		} else {
			KeyValuePair<string, Texture2D> cachedPic = cachedPictures.Find(cached => cached.Key == pictureId);
			if (cachedPic.Equals(new KeyValuePair<string, Texture2D>()) == true) {
				request.DownloadPicture("file://" + pictureLocalPath);
			} else {
				return cachedPic.Value;
			}
		}
		return null;
	}
	
	public void Poll() {	
		twitterRequests.Poll();

		// With one request ongoing and a limit of 2, at most one new request is dequeued per Poll.
		// A request that fails immediately still uses up that iteration.
		for (int i = ongoingRequests.Count; i < maxSimultaneousRequests; i++) {
			if (waitingRequests.Count == 0) {
				break;
			}
			
			Request request = waitingRequests.Dequeue();
			
			
			Texture2D texture = null;
			if (request.facebookId != null) {
				texture = FetchFacebookPicture(request);
			} else if (request.twitterId != null) {
				if (TurboNet.instance.IsAuthenticated() == true && TurboNet.instance.user.IsLoggedIn<TwitterCredentials>() == true) {
					texture = FetchTwitterPicture(request);
				} else {
					RequestFailed(request, "You must be logged in with Twitter to see Twitter images.");
					continue;
				}
			} else {
				RequestFailed(request, "No Facebook or Twitter ID.");
				continue;
			}

			// Null means a WWW was started or a Twitter lookup is pending, so the request is
			// tracked as ongoing.
			if (texture == null) {
				ongoingRequests.Add(request);
			} else {
				RequestSuccessful(request, texture);
			}
		}
		// PollRequest can remove the current entry from this list. When that happens, the entry
		// that shifts into its place is reached on a later Poll.
		for (int i = 0; i < ongoingRequests.Count; i++) {
			PollRequest(ongoingRequests[i]);
		}
	}

	private void PollRequest(Request request) {
		WWW www = request.www;
		if (www == null || www.isDone == false) {
			return;
		}

		// A 302 restarts the download at the redirect target, and the request stays ongoing.
		if (www.responseHeaders.ContainsKey("STATUS") && (www.responseHeaders["STATUS"] == "HTTP/1.1 302 Found")) {
			request.DownloadPicture(www.responseHeaders["LOCATION"]);
			return;
		}

		// On a network error, a disk copy of any age is used as a fallback. If that local load
		// itself errors, the request fails.
		if (www.error != null) {
			string path = request.GetPicturePath();
			if (request.isDownloadingLocalFile == false && File.Exists(path) == true) {
				request.DownloadPicture("file://" + path);
			} else {
				RequestFailed(request, www.error);
			}
			return;
		}
		
		Texture2D texture = www.texture;
		if (texture == null || texture.width == 8) { // Placeholder texture is always 8x8
			// The StaticHandler will serve some default profile picture if facebook profile has been deleted
			RequestFailed(request, "Image not found on server");
			return;
		}
		
		// Cache the picture
		cachedPictures.RemoveAll(cached => cached.Key == request.GetId());
		cachedPictures.Add(new KeyValuePair<string, Texture2D>(request.GetId(), texture));
		// Removing the old entry first keeps one entry per ID. With a limit of 50, the add that
		// makes 51 entries evicts the oldest one at index 0.
		if (cachedPictures.Count > maxCachedPics) {
			cachedPictures.RemoveAt(0);
		}
		
		// Save the picture to disk if it was downloaded and not loaded from local storage already
		if (request.isDownloadingLocalFile == false) {
			string path = request.GetPicturePath();
			// The file is deleted first because File.OpenWrite does not truncate, so a shorter PNG
			// would otherwise leave the old trailing bytes in place.
			if (File.Exists(path)) {
				File.Delete(path);
			}
			
			using (FileStream file = File.OpenWrite(path)) {
				byte[] bytes = texture.EncodeToPNG();
				file.Write(bytes, 0, bytes.Length);
			}
		}
		
		RequestSuccessful(request, texture);
	}

	private void RequestSuccessful(Request request, Texture2D texture) {
		// Remove is harmless for requests that were never added, such as memory-cache hits
		// completed straight from Poll.
		ongoingRequests.Remove(request);
		if (request.onSuccess != null) {
			request.onSuccess(texture);
		}
	}
	
	private void RequestFailed(Request request, string errorMessage) {
		ongoingRequests.Remove(request);
		if (request.onFailed != null) {
			request.onFailed(errorMessage);
		}
	}
	
	/// <summary>
	/// Adds a UITexture to the sprite's object on first use, copying its size and depth and a new
	/// copy of its material, or reuses an existing one. A null texture hides the UITexture and
	/// shows the sprite again.
	/// </summary>
	public static void SetPicture(Texture2D newTexture, UISprite oldSprite) {
		var depth = 0;
		Material material = null;
		
		UITexture newSprite = oldSprite.GetComponent<UITexture>();
		if (newTexture == null) {
			
			if (newSprite != null) {
				newSprite.enabled = false;
			}
			oldSprite.enabled = true;
			
		} else {
			
			oldSprite.enabled = false;
			

			int width = oldSprite.width;
			int height = oldSprite.height;
			material = oldSprite.material;
			depth = oldSprite.depth;

			if (newSprite == null) {
				newSprite = oldSprite.gameObject.AddComponent<UITexture>();
				newSprite.width = width;
				newSprite.height = height;
				newSprite.material = new Material(material);
				newSprite.depth = depth;
			}
			
			// When the UITexture was created just above, its material is a copy, so the sprite's
			// own material keeps its texture.
			newSprite.material.mainTexture = newTexture;
			newSprite.enabled = true;
		}
	}
}
