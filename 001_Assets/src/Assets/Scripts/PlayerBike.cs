using UnityEngine;

/// @brief	The bike the player rides in a race.
public class PlayerBike : MonoBehaviour {
	public int bikeClass;

	/// @brief	The bike in the native physics (MadSkillsPhysics.AddBike), and how it was made there.
	public System.IntPtr physicsPtr;
	public bool turboEnabled;
	public bool isEasyMode;

	/// @brief	What the physics reported after its last step.
	public bool hasCrashed;
	public bool riderIsInContact;
	public bool riderTorsoIsInContact;
	public BikePhysics physics = new BikePhysics();
	public BikeWheel rearWheel = new BikeWheel();
	public BikeWheel frontWheel = new BikeWheel();
	public BikeNode bikeNode = new BikeNode();

	/// @brief	The physics put the bike back (at the start, or where it crashed): the drawn bike goes there.
	public void ResetBike() {
		UpdateParticles();
	}

	/// @brief	The drawn bike follows its particles: between its wheel hubs, tilted along them, on its lane.
	public void UpdateParticles() {
		Vector2 rear = physics.GetParticle(BikePhysics.rearHub);
		Vector2 front = physics.GetParticle(BikePhysics.frontHub);
		Vector2 middle = (rear + front) * 0.5f;
		transform.localPosition = new Vector3(middle.x, middle.y, transform.localPosition.z);
		transform.localRotation = Math.ToRotation(front - rear);
	}
}
