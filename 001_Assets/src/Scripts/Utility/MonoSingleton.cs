using UnityEngine;

/// <summary>
/// A MonoBehaviour of which one lives at a time. <c>instance</c> finds it, or makes a GameObject named
/// after the class carrying it; <c>Init</c> runs once when it starts living.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	static T m_instance;

	public static T instance
	{
		get
		{
			if (m_instance == null)
			{
				T[] found = Object.FindObjectsOfType<T>();
				if (found.Length > 0)
				{
					found[0].Register();
				}
				else
				{
					new GameObject(typeof(T).Name).AddComponent<T>().Register();
				}
			}
			return m_instance;
		}
	}

	/// <summary>The living instance, or null: never makes one.</summary>
	public static T weakInstance
	{
		get { return m_instance != null ? m_instance : null; }
	}

	public static bool hasInstance
	{
		get { return m_instance != null; }
	}

	public static void EnsureExistance()
	{
		T existing = instance;
	}

	protected virtual void Awake()
	{
		Register();
	}

	protected virtual void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	protected virtual void Init()
	{
	}

	void Register()
	{
		if (m_instance == null)
		{
			m_instance = (T)this;
			Init();
		}
	}
}
