using UnityEngine;

/// <summary>
/// The refresh button of a list: shows the node of its state (idle, loading, failed).
/// </summary>
public class RefreshButton : MonoBehaviour
{
	public enum State
	{
		Normal,
		Loading,
		Failure
	}

	[SerializeField]
	private GameObject normalNode;
	[SerializeField]
	private GameObject loadingNode;
	[SerializeField]
	private GameObject failureNode;

	private State _state;

	public State state
	{
		get { return _state; }
		set
		{
			_state = value;
			normalNode.SetActive(value == State.Normal);
			loadingNode.SetActive(value == State.Loading);
			failureNode.SetActive(value == State.Failure);
		}
	}
}
