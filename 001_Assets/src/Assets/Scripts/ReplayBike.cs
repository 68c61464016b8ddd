using UnityEngine;

/// @brief	An opponent's bike in a race, driven by a replay: at each moment of the race clock it stands where the
///			replay's bike stood then, between its wheel hubs.
public class ReplayBike : MonoBehaviour {
	public Replay replay;

	public static ReplayBike Create(OpponentDetails opponent, Track track) {
		ReplayBike bike = new GameObject("ReplayBike " + opponent.name).AddComponent<ReplayBike>();
		track.transform.AddChild(bike.transform);
		bike.replay = opponent.replay ?? (opponent.replay = Replay.Load(opponent.replayFilePath));
		return bike;
	}

	void Update() {
		if (replay.frames.Count == 0)
			return;
		int step = Mathf.Clamp((int)(MonoSingleton<LogicSystem>.instance.raceTime / Time.fixedDeltaTime), 0, replay.frames.Count - 1);
		Vector4 frame = replay.frames[step];
		Vector2 rear = new Vector2(frame.x, frame.y);
		Vector2 front = new Vector2(frame.z, frame.w);
		Vector2 middle = (rear + front) * 0.5f;
		transform.localPosition = new Vector3(middle.x, middle.y, transform.localPosition.z);
		transform.localRotation = Math.ToRotation(front - rear);
	}
}
