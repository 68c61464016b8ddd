/*
 * Base for pits entries: a pits reference plus a string id.
 */
using UnityEngine;

public class PitsItem : MonoBehaviour
{
	public Pits pits;
	public string id;
}
