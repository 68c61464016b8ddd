using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-down list: the label shows the chosen item (or the title until one is chosen); Toggle opens the
/// list of items, one row each, and tapping a row chooses it, closes the list and calls onSelect.
/// </summary>
public class DropDownList : MonoBehaviour
{
	public Action<string> onSelect;

	[SerializeField] UILabel selectedLabel = null;
	[SerializeField] GameObject list = null;
	[SerializeField] MenuButton itemTemplate = null;
	[SerializeField] float itemSpacing = 60;

	List<string> items = new List<string>();
	List<GameObject> rows = new List<GameObject>();

	public bool isOpen
	{
		get { return list.activeSelf; }
	}

	public void Init(List<string> items, int selectedIndex, string title = null)
	{
		this.items = items;
		rows.ForEach(row => Destroy(row));
		rows.Clear();

		for (int i = 0; i < items.Count; i++)
		{
			var row = Instantiate(itemTemplate.gameObject) as GameObject;
			row.name = items[i];
			GameObjectTools.AddChild(list.transform, row.transform);
			Vector3 position = itemTemplate.transform.localPosition;
			position.y -= itemSpacing * i;
			row.transform.localPosition = position;
			row.GetComponentInChildren<UILabel>().text = items[i];

			var button = row.GetComponent<MenuButton>();
			button.clickTarget = this;
			button.functionName = "OnClickItem";
			button.arguments = new List<string> { i.ToString() };
			row.SetActive(true);
			rows.Add(row);
		}
		itemTemplate.gameObject.SetActive(false);

		selectedLabel.text = title ?? items[selectedIndex];
		list.SetActive(false);
	}

	public void Toggle()
	{
		list.SetActive(!list.activeSelf);
	}

	void OnClickItem(MenuButton.ClickEvent e)
	{
		string item = items[int.Parse(e.arguments[0])];
		selectedLabel.text = item;
		list.SetActive(false);
		if (onSelect != null)
			onSelect(item);
	}
}
