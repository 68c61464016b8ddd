using System;
using UnityEngine;

public class Bailout : MonoBehaviour
{
	public static Exception exception;

	private void Start()
	{
		if (Bailout.exception != null)
		{
			UILabel component = base.GetComponent<UILabel>();
			if (component != null)
			{
				string text = component.text;
				string[] array = Bailout.exception.StackTrace.Split(new char[]
				{
					'\n'
				}, StringSplitOptions.RemoveEmptyEntries);
				string str = string.Empty;
				int num = 8;
				for (int i = 0; i < num; i++)
				{
					if (i >= array.Length)
					{
						break;
					}
					if (i != 0)
					{
						str += "\n";
					}
					str += array[i];
				}
				text = string.Concat(new object[]
				{
					text,
					"\n\n",
					Bailout.exception.GetType(),
					": ",
					Bailout.exception.Message,
					"\n",
					str
				});
                component.text = text;
			}
            BugReportUtil.SendReport("Bailout", Bailout.exception.Message, Bailout.exception, null);
		}
	}
}
