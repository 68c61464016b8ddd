/*
 * Connects PlayerBike and Track objects to a native physics library. AddTrack builds the native
 * track, AddBike builds a native bike on it, ResetBike places a bike and seeds its sanity-check
 * history, and UpdatePhysics steps every registered bike each tick and copies native particle and
 * wheel data back. The order of calls matters: the track must exist before AddBike, and ResetBike
 * must run for a bike before UpdatePhysics reads that bike's entry in previousBikePositions. If a
 * stepped bike's checked coordinates become non-finite or jump too far, the game loads the menu
 * scene and shows an error.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;

public class MadSkillsPhysics : MonoSingleton<MadSkillsPhysics>
{
	private Track track;

	[SerializeField] private float startGatePosX;

	#region Native Methods
	[DllImport("MadSkillsPhysics")]
	static extern System.IntPtr MadSkillsPhysics_CreateBike(System.IntPtr track, float bikePosZ, bool turboIsEnabled, bool isEasyMode, int bikeClass);

	[DllImport("MadSkillsPhysics")]
	static extern System.IntPtr MadSkillsPhysics_CreateTrack(int xsize, int ysize, int[] heightData);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_Step(IntPtr bike, float timesliceToRender, float xLean, float yLean, bool isThrottling, bool isBraking);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_GetParticlePositions(IntPtr bike, int length, float[] positions, out bool hasCrashed, out float rearWheelAngVel, out float frontWheelAngVel, out float rearWheelTrackPenetration, out float frontWheelTrackPenetration, out bool usesRocket, out bool riderCollision, out bool riderTorsoCollision, out float rearWheelMaxStress, out float frontWheelMaxStress);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_ResetBike(IntPtr bike, float x, float y, bool atStart, float startGatePosX);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_SetRiderDamp(IntPtr bike, float damp);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_CrossedFinishLine(IntPtr bike);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_UseRocket(IntPtr bike, float initialMagnitude = 4200.0f, float initialDuration = 0.1f, float boostMagnitude = 100.0f, float boostDuration = 5.0f);

	[DllImport("MadSkillsPhysics")]
	static extern void MadSkillsPhysics_PrintParticleState(IntPtr bike, float x, float y, float z);
	#endregion Native Methods

	private List<PlayerBike> bikes = new List<PlayerBike>();

	public static void AddBike(PlayerBike bike)
	{
		// The native side only ever receives a class from 0 to 6; for example, bikeClass 9 becomes
		// 6 and -1 becomes 0.
		int bikeClassThatCanActuallyHappenInUnity = Mathf.Clamp(bike.bikeClass, 0, 6);
		// With no track, no native bike is created, but the bike is still added to the list below.
		// UpdatePhysics steps a bike only while the track is set and its physicsPtr is not
		// IntPtr.Zero.
		if(MonoSingleton<MadSkillsPhysics>.instance.track)
		{
			Debug.Log("Adding bike");
			bike.physicsPtr = MadSkillsPhysics_CreateBike(MonoSingleton<MadSkillsPhysics>.instance.track.physicsPtr, bike.transform.position.z, bike.turboEnabled, bike.isEasyMode, bikeClassThatCanActuallyHappenInUnity);
		}
		else
		{
			Debug.LogError("No track,");
		}
		MonoSingleton<MadSkillsPhysics>.instance.bikes.Add(bike);
	}

	public static void AddTrack(Track track)
	{
		// The native track is built from the height map's dimensions and height array. Its handle
		// is stored on the Track so that AddBike can create bikes on it.
		track.physicsPtr = MadSkillsPhysics_CreateTrack(track.hmap.xsize, track.hmap.ysize, track.hmap.heightData);
		MonoSingleton<MadSkillsPhysics>.instance.track = track;
	}

	public static void ResetBike(PlayerBike bike, float x, float y, bool atStart)
	{
		bool hasCrashed = false;
		// startGatePosX comes from the serialized field on the singleton instance, so the
		// inspector value applies to every reset.
		MadSkillsPhysics_ResetBike(bike.physicsPtr, x, y, atStart, MonoSingleton<MadSkillsPhysics>.instance.startGatePosX);
		float fWAngVel;
		float rWAngVel;
		float fWTrackPenetration;
		float rWTrackPenetration;
		bool actualHasRocket;

		// Reads back the state after the reset. The crash flag and rocket state are kept, but the
		// wheel values are overwritten with zero just below so the bike starts at rest.
		MadSkillsPhysics_GetParticlePositions(bike.physicsPtr, 48, bike.physics.positions, out hasCrashed, out rWAngVel, out fWAngVel, out rWTrackPenetration, out fWTrackPenetration, out actualHasRocket, out bike.riderIsInContact, out bike.riderTorsoIsInContact, out bike.rearWheel.maxStress, out bike.frontWheel.maxStress);

		bike.rearWheel.angVel = 0;
		bike.frontWheel.angVel = 0;
		bike.rearWheel.penetration = 0;
		bike.frontWheel.penetration = 0;
		bike.rearWheel.maxStress = 0;
		bike.frontWheel.maxStress = 0;
		bike.hasCrashed = hasCrashed;
		bike.bikeNode.rocketEnabled = actualHasRocket;
		bike.ResetBike();

		// Seeds the per-bike history for the jump check in UpdatePhysics with the current values
		// at testBikeIndices. This replaces any earlier array stored for the same bike.
		float[] previousBikePositions = new float[testBikeIndices.Length];
		MonoSingleton<MadSkillsPhysics>.instance.previousBikePositions[bike] = previousBikePositions;
		for(int i=0; i<testBikeIndices.Length; ++i)
		{
			int index = testBikeIndices[i];
			previousBikePositions[i] = bike.physics.positions[index];
		}

	}
	
	/// <summary>
	/// These are indices into bike.physics.positions that UpdatePhysics compares from one step to
	/// the next.
	/// </summary>
	static readonly int[] testBikeIndices = new int[] { 92, 93, 94, 95 };
	
	private Dictionary<PlayerBike, float[]> previousBikePositions = new Dictionary<PlayerBike, float[]>();
	
	private static readonly string[] profilerBikeNameLookupTable = { "Update Bike 0", "Update Bike 1", "Update Bike 2", "Update Bike 3", "Update Bike 4", "Update Bike 5", "Update Bike 6" };

	public static void UpdatePhysics(Vector2 lean, bool isThrottling, bool isBraking)
	{
		if (SceneLoader.isLoading) {
			// Bikes may not be ready for processing; skip
			return;
		}

		// Each bike is stepped by one Time.fixedDeltaTime using the same lean and button input. If
		// one bike throws an exception, it is logged and the loop moves on to the next bike.
		int numBikes = MonoSingleton<MadSkillsPhysics>.instance.bikes.Count;
		PlayerBike bike = null;
		for(int i=0; i<numBikes; ++i)
		{
			bike = MonoSingleton<MadSkillsPhysics>.instance.bikes[i];
			bool hasCrashed = false;
			if(bike != null)
			{
				try{
					if(MonoSingleton<MadSkillsPhysics>.instance.track != null && bike.physicsPtr != IntPtr.Zero)
					{

						// An active rocket counts as throttle, so the bike keeps driving while it
						// burns even when the throttle is released.
						MadSkillsPhysics_Step(bike.physicsPtr, Time.fixedDeltaTime, lean.x, lean.y, isThrottling || bike.bikeNode.rocketEnabled, isBraking);

						float rWAngVel;
						float fWAngVel;
						float rWTrackPenetration;
						float fWTrackPenetration;
						bool hasRocket;

						MadSkillsPhysics_GetParticlePositions(bike.physicsPtr, 48, bike.physics.positions, out hasCrashed, out rWAngVel, out fWAngVel, out rWTrackPenetration, out fWTrackPenetration, out hasRocket, out bike.riderIsInContact, out bike.riderTorsoIsInContact, out bike.rearWheel.maxStress, out bike.frontWheel.maxStress);

						bike.rearWheel.angVel = rWAngVel;
						bike.frontWheel.angVel = fWAngVel;
						bike.rearWheel.penetration = rWTrackPenetration;
						bike.frontWheel.penetration = fWTrackPenetration;

						// Native crash and rocket state replace the managed flags on every step,
						// and UpdateParticles then works from the fresh positions.
						bike.hasCrashed = hasCrashed;
						bike.bikeNode.rocketEnabled = hasRocket;
						
						bike.UpdateParticles();
						
							//We check if the resulting bike positions looks sane. A few times strange errors has occurred where the bike position becomes NaN or
							//whacks out by flying hundreds of meters out. This is the first reflex check to see if we can prevent that from happening outright.
							bool arePositionsBroken = false;
							bool haveBikeExploded = false;
							// This lookup throws if ResetBike was never called for this bike; the
							// catch below logs the exception and the loop continues.
							float[] previousBikePositions = MonoSingleton<MadSkillsPhysics>.instance.previousBikePositions[bike];
							for(int iParticle=0; iParticle<testBikeIndices.Length; ++iParticle)
							{
								int index = testBikeIndices[iParticle];
								float actual = bike.physics.positions[index];
								arePositionsBroken |= !isFloatSafeForBike(actual);
								float dist = Mathf.Abs(actual - previousBikePositions[iParticle]);
								// A change of more than 15 units in one step counts as exploded;
								// for example, a previous value of 10.0 and an actual value of
								// 30.0 give 20, which is over 15. The history is updated even when
								// the check fails.
								haveBikeExploded |= dist > 15.0f;
								
								previousBikePositions[iParticle] = actual;
							}
							// Either failure loads the menu scene. Once it has loaded, the stashed
							// menu is popped and an error alert is shown, with the explosion
							// message taking priority over the broken-position one.
							if(arePositionsBroken || haveBikeExploded)
							{
								SceneLoader.Load(Scenes.menuScene, delegate() 
								{ 
									MonoSingleton<MenuSystem>.instance.StashPop();
									if(haveBikeExploded)
									{
										Alert.ShowError("Oops, Sorry!", "It appears like your bike exploded, if you see this popup more than once then report it to us by sending an email to support@game-studio.example along with what device you have and a description of what you were doing at the time..", Alert.Type.Ok);
									}
									else if(arePositionsBroken)
									{
										Alert.ShowError("Oops, Sorry!", "Something went terribly wrong...\n\nReport this by sending an email to support@game-studio.example along with what device you have and a description of what you were doing at the time.", Alert.Type.Ok);
									}
								});
								// Once a scene load has been requested, the remaining bikes are
								// not stepped in this call.
								break; //break for-loop, not just return
							}
					}
				}//try
				catch(System.Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
			{
				Debug.LogError("Bike is null!");
			}
		}
	}

	static bool isFloatSafeForBike(float f)
	{
		// NaN and positive or negative infinity fail this check. Any finite value passes no matter
		// how large; large jumps are caught by the distance check instead.
		return !float.IsNaN(f) && !float.IsInfinity(f);
	}

	public static void SetRiderDamp(PlayerBike bike, float damp)
	{
		MadSkillsPhysics_SetRiderDamp(bike.physicsPtr, damp);
	}

	public static void CrossedFinishLine(PlayerBike bike)
	{
		MadSkillsPhysics_CrossedFinishLine(bike.physicsPtr);
	}

	public static void UseRocket(PlayerBike bike)
	{
		// Passes its own magnitudes and durations, so the default values on the extern declaration
		// are not used on this path.
		MadSkillsPhysics_UseRocket(bike.physicsPtr, 2200.0f, 0.1f, 150.0f, 1.0f);
	}

	public static void PrintParticleState(PlayerBike bike, Vector3 relativeToPosition)
	{
		MadSkillsPhysics_PrintParticleState(bike.physicsPtr, relativeToPosition.x, relativeToPosition.y, relativeToPosition.z);
	}
}
