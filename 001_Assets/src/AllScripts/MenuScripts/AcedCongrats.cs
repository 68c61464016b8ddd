/*
 * Congratulation menu that shows a track name. Releasing Accelerate closes it, unless a scene is
 * loading or the menu system is in a transition.
 */
using UnityEngine;

using Drasania;

public class AcedCongrats : Menu
{
	[SerializeField] private UILabel trackNameLabel;
	
	public string trackName
	{
		get
		{
			return trackNameLabel.text;
		}
		set
		{
			trackNameLabel.text = value;
			trackNameLabel.MarkAsChanged(); 
		}
	}

	protected override void Start()
	{
		base.Start();
	}
	
	public override void OnExit ()
	{
		
	}
	
	protected override void Update()
	{
		
		if( !SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate") )
		{
			DoBack();
		}
		
		base.Update();
	}
}
