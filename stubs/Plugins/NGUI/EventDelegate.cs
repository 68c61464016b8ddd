// Stand-in for NGUI's EventDelegate: a callback kept in the event lists of buttons, inputs and animations,
// or, as a prefab wires it, a method of a target script called by name.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	readonly Callback mCallback;

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;

	public EventDelegate() {}

	public EventDelegate(Callback call) { mCallback = call; }

	public bool Execute()
	{
		if (mCallback != null) mCallback();
		else if (mTarget != null && !string.IsNullOrEmpty(mMethodName)) mTarget.SendMessage(mMethodName);
		else return false;
		return true;
	}

	// Runs every delegate of the list; delegates added while it runs run too.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ++i)
			if (list[i] != null) list[i].Execute();
	}
}
