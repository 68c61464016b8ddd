using UnityEngine;

/// <summary>
/// Loads a scene and calls back when it is there. While it loads, menus ignore their keys.
/// </summary>
public class SceneLoader : MonoBehaviour
{
	public delegate void OnDoneLoadingDelegate();

	public static bool isLoading { get; private set; }

	private OnDoneLoadingDelegate onDoneLoading;

	public static void Load(string scene, OnDoneLoadingDelegate onDoneLoading)
	{
		isLoading = true;
		GameObject o = new GameObject("SceneLoader");
		Object.DontDestroyOnLoad(o);
		o.AddComponent<SceneLoader>().onDoneLoading = onDoneLoading;
		Application.LoadLevel(scene);
	}

	private void OnLevelWasLoaded(int level)
	{
		isLoading = false;
		Object.Destroy(gameObject);
		if (onDoneLoading != null)
		{
			onDoneLoading();
		}
	}
}
