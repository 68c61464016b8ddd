/*
 * On start, if a static exception was recorded, appends its type, its message and up to eight
 * non-empty stack lines to this label's existing text. It then sends a bug report, even when there
 * is no label.
 */
using System;
using UnityEngine;

public class Bailout : MonoBehaviour
{
	public static Exception exception;

	private void Start()
	{
		if (exception != null)
		{
			UILabel label = GetComponent<UILabel>();
			if (label != null)
			{
				string text = label.text;
				string[] stackLines = exception.StackTrace.Split(new char[]
				{
					'\n'
				}, StringSplitOptions.RemoveEmptyEntries);
				string stackTop = string.Empty;
				for (int i = 0; i < 8; i++)
				{
					if (i >= stackLines.Length)
					{
						break;
					}
					if (i != 0)
					{
						stackTop += "\n";
					}
					stackTop += stackLines[i];
				}
				text = string.Concat(
					text,
					"\n\n",
					exception.GetType(),
					": ",
					exception.Message,
					"\n",
					stackTop
				);
                label.text = text;
			}
            BugReportUtil.SendReport("Bailout", exception.Message, exception, null);
		}
	}
}
