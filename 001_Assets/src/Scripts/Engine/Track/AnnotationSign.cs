/*
 * Forwards its OnPress and OnClick messages to the assigned delegates, passing itself, and skips
 * any delegate left unassigned.
 */
using System;
using UnityEngine;

public class AnnotationSign : MonoBehaviour
{
	public Action<AnnotationSign> onPress;

	public Action<AnnotationSign> onClick;

	private void OnPress()
	{
		if (this.onPress != null)
		{
			this.onPress(this);
		}
	}

	private void OnClick()
	{
		if (this.onClick != null)
		{
			this.onClick(this);
		}
	}
}
