/*
 * Mutes race sounds in the game sound manager when this object starts.
 */
using UnityEngine;

internal class MenuAudioSetup : MonoBehaviour
{
	private void Start()
	{
		MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;
	}
}
