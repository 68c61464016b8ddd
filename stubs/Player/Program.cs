// Stand-in for the Unity player: it starts the game's first scene through the game's own code (Game.Start),
// runs the frames of the engine stand-in, and plays the player's part from typed lines on standard input:
//   show                      the active objects under the menu system and the popups, with texts, inputs, sprites
//                             and the size of a shown picture (a UITexture's)
//   click PATH                a tap on the object at PATH (NGUI's OnClick); PATH is the rest of the line
//   send PATH METHOD [ARG...] a tap on a MenuButton wired to METHOD of the object at PATH, with ARGs
//   type PATH TEXT            types TEXT into the UIInput at PATH on the on-screen keyboard and submits it
//   key KEYCODE               the key goes down for a frame, then up
//   hold KEYCODE SECONDS      the key stays down that long
//   wait SECONDS              frames run while real time passes (network answers arrive)
//   quit
// PATH is a path of active objects' names from a root object, e.g. MenuSystem/MainMenu/Buttons; of several objects of
// one name, NAME#N is the Nth after the first (show prints them so).
// A tap goes through the UI camera above the object (NGUI's UICamera): while the game has it off, or the object's
// collider is off, the tap is dropped.
// After each command frames run (1 s of game time), then on while the shown menus' or popups' camera is off (a menu
// or popup coming in, its animations on the real clock), at most 5 s, as a player waits for the screen.
// On quit (or the end of input) the player ends as Unity's does: OnApplicationQuit, then the PlayerPrefs are saved.
// URLs the game opens and its calls to the Android side are printed after each command ("url:", "android:").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

static class Program
{
	const float frameSeconds = 1f / 30f;
	const int settleFrames = 30;
	const double settleSeconds = 5;

	static int urlsPrinted, androidPrinted;

	static void Main()
	{
		Game.Start();
		Settle();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words[0] == "quit") break;
			Console.WriteLine("> " + line.Trim());
			try
			{
				Run(words, line.Trim());
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
			PrintRequests();
		}
		EngineHost.Quit();
	}

	static void Run(string[] words, string line)
	{
		switch (words[0])
		{
			case "show":
				Show();
				break;
			case "click":
				GameObject tapped = Find(line.Substring(words[0].Length).Trim());
				Tap(tapped, tapped);
				Settle();
				break;
			case "send":
				Send(Find(words[1]), words[2], words.Skip(3).ToList());
				Settle();
				break;
			case "type":
				UIInput input = Find(words[1]).GetComponent<UIInput>();
				EngineHost.SetKeyboard(true);
				input.value = line.Substring(line.IndexOf(words[1], line.IndexOf(' ')) + words[1].Length).Trim();
				input.Submit();
				EngineHost.SetKeyboard(false);
				Settle();
				break;
			case "key":
				KeyCode key = Key(words[1]);
				EngineHost.SetKey(key, true);
				EngineHost.RunFrame();
				EngineHost.SetKey(key, false);
				Settle();
				break;
			case "hold":
				KeyCode held = Key(words[1]);
				EngineHost.SetKey(held, true);
				RunFrames(System.Math.Max(1, (int)System.Math.Round(float.Parse(words[2]) / frameSeconds)));
				EngineHost.SetKey(held, false);
				Settle();
				break;
			case "wait":
				Stopwatch clock = Stopwatch.StartNew();
				double seconds = double.Parse(words[1]);
				while (clock.Elapsed.TotalSeconds < seconds)
				{
					EngineHost.RunFrame();
					Thread.Sleep(TimeSpan.FromSeconds(frameSeconds));
				}
				break;
			default:
				Console.WriteLine("commands: show, click PATH, send PATH METHOD [ARG...], type PATH TEXT, key KEYCODE, hold KEYCODE SECONDS, wait SECONDS, quit");
				break;
		}
	}

	/// <summary>Runs the settle frames, then frames on the real clock while the input of the shown screen is off.</summary>
	static void Settle()
	{
		RunFrames(settleFrames);
		Stopwatch clock = Stopwatch.StartNew();
		while (InputBlocked() && clock.Elapsed.TotalSeconds < settleSeconds)
		{
			EngineHost.RunFrame();
			Thread.Sleep(TimeSpan.FromSeconds(frameSeconds));
		}
	}

	/// <summary>Whether the UI camera of the popups (when shown), else of the menus, is off.</summary>
	static bool InputBlocked()
	{
		GameObject shown = EngineHost.rootObjects.FirstOrDefault(r => r.name == "PopupSystem" && r.activeInHierarchy)
			?? EngineHost.rootObjects.FirstOrDefault(r => r.name == "MenuSystem" && r.activeInHierarchy);
		UICamera camera = shown != null ? shown.GetComponent<UICamera>() : null;
		return camera != null && !camera.enabled;
	}

	static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++) EngineHost.RunFrame();
	}

	static KeyCode Key(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	/// <summary>The active object at path (NAME#N: the Nth after the first of that name); makes no part.</summary>
	static GameObject Find(string path)
	{
		string[] parts = path.Split('/');
		GameObject root = EngineHost.rootObjects.FirstOrDefault(r => r.name == parts[0] && r.activeInHierarchy);
		Transform t = root != null ? root.transform : null;
		foreach (string part in parts.Skip(1))
		{
			int hash = part.LastIndexOf('#'), n = 0;
			string name = hash > 0 && int.TryParse(part.Substring(hash + 1), out n) ? part.Substring(0, hash) : part;
			if (t != null) t = Children(t).Where(c => c.name == name).Skip(n).FirstOrDefault();
		}
		if (t == null) throw new ArgumentException("no active object at " + path);
		return t.gameObject;
	}

	static IEnumerable<Transform> Children(Transform t)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			if (t.GetChild(i).gameObject.activeSelf) yield return t.GetChild(i);
		}
	}

	/// <summary>The tap on a button the prefab would wire to METHOD: the game's MenuButton does the call.</summary>
	static void Send(GameObject target, string method, List<string> arguments)
	{
		MonoBehaviour receiver = target.GetComponents<MonoBehaviour>().FirstOrDefault(b => HasMethod(b.GetType(), method));
		if (receiver == null) throw new ArgumentException(target.name + " has no " + method);
		GameObject buttonObject = new GameObject(method);
		MenuButton button = buttonObject.AddComponent<MenuButton>();
		button.functionName = method;
		button.clickTarget = receiver;
		button.arguments = arguments;
		Tap(buttonObject, target);
		UnityEngine.Object.Destroy(buttonObject);
	}

	/// <summary>
	/// A tap on a button seen as part of seenAs: dropped while the UI camera above it is off (input blocked), or the
	/// button's collider is off (NGUI's ray hits no switched-off collider).
	/// </summary>
	static void Tap(GameObject button, GameObject seenAs)
	{
		UICamera camera = seenAs.GetComponentsInParent<UICamera>(true).FirstOrDefault();
		if (camera != null && !camera.enabled) Console.WriteLine("(input blocked: the tap is dropped)");
		else if (button.GetComponents<Collider>().Any(c => !c.enabled)) Console.WriteLine("(the button is off: the tap is dropped)");
		else UICamera.Notify(button, "OnClick", null);
	}

	static bool HasMethod(Type type, string method)
	{
		for (; type != null; type = type.BaseType)
		{
			if (type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(m => m.Name == method)) return true;
		}
		return false;
	}

	static void Show()
	{
		List<GameObject> shown = EngineHost.rootObjects.Where(root => (root.name == "MenuSystem" || root.name == "PopupSystem") && root.activeInHierarchy).ToList();
		foreach (GameObject root in shown) Print(root.transform, 0);
		if (shown.Count == 0) Console.WriteLine("(no menu or popup shown)");
	}

	static void Print(Transform t, int depth, int index = 0)
	{
		StringBuilder text = new StringBuilder(new string(' ', depth * 2) + t.gameObject.name + (index > 0 ? "#" + index : ""));
		UILabel label = t.gameObject.GetComponents<UILabel>().FirstOrDefault();
		if (label != null && !string.IsNullOrEmpty(label.text)) text.Append("  label \"" + label.text.Replace("\n", "\\n") + "\"");
		UIInput input = t.gameObject.GetComponents<UIInput>().FirstOrDefault();
		if (input != null) text.Append("  input \"" + input.value + "\"");
		UISprite sprite = t.gameObject.GetComponents<UISprite>().FirstOrDefault();
		if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) text.Append("  sprite \"" + sprite.spriteName + "\"");
		UITexture picture = t.gameObject.GetComponents<UITexture>().FirstOrDefault();
		Texture shown = picture != null && picture.enabled ? picture.material.mainTexture : null;
		if (shown != null) text.Append("  texture " + shown.width + "x" + shown.height);
		Console.WriteLine(text);
		List<Transform> children = Children(t).ToList();
		for (int i = 0; i < children.Count; i++) Print(children[i], depth + 1, children.Take(i).Count(c => c.name == children[i].name));
	}

	static void PrintRequests()
	{
		for (; urlsPrinted < Application.openedURLs.Count; urlsPrinted++) Console.WriteLine("url: " + Application.openedURLs[urlsPrinted]);
		for (; androidPrinted < AndroidJavaObject.calls.Count; androidPrinted++) Console.WriteLine("android: " + AndroidJavaObject.calls[androidPrinted]);
	}
}
