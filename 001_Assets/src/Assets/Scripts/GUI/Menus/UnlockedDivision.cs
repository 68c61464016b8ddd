/*
 * A menu closed by releasing Accelerate, which calls DoBack unless a scene is loading or a menu
 * transition is running.
 */
using UnityEngine;

public class UnlockedDivision : Menu 
{
	public override void OnExit()
	{
		string divisionToUse = null;

		var divisions = Divisions.instance.divisions;
		for (int i = 0; i < divisions.Count; i ++)
		{
			var div = divisions[i];
			if (!div.unlocked)
				break;

			divisionToUse = div.filename;
		}
	}

	protected override void DoBack()
	{
		base.DoBack();
	}

	protected override void Update()
	{
		if (!SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate"))
		{
			DoBack();
		}

		base.Update();
	}
}
