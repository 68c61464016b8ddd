using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A menu kept while its scene is gone: its prefab name and the values of its [RestoreFromStash] fields.
/// </summary>
public class StashedMenu
{
	private readonly Dictionary<FieldInfo, object> values = new Dictionary<FieldInfo, object>();

	public StashedMenu(Menu menu)
	{
		menuName = menu.name;
		foreach (FieldInfo field in menu.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (field.IsDefined(typeof(RestoreFromStashAttribute), true))
			{
				values[field] = field.GetValue(menu);
			}
		}
	}

	public string menuName { get; private set; }

	/// <summary>Makes the menu again from its prefab, with the stashed values, and lets it restore itself.</summary>
	public Menu ToMenu()
	{
		Object prefab = GameResources.LoadPrefab(menuName);
		GameObject o = Object.Instantiate(prefab) as GameObject;
		o.name = prefab.name;
		Menu menu = o.GetComponent<Menu>();
		foreach (KeyValuePair<FieldInfo, object> value in values)
		{
			value.Key.SetValue(menu, value.Value);
		}
		menu.StashRestore();
		return menu;
	}
}
