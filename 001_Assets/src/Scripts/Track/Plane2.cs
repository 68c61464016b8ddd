using UnityEngine;

/// <summary>
/// A line of the track's 2D plane: the points p where Dot(normal, p) equals distance.
/// </summary>
public struct Plane2
{
	public Vector2 normal;
	public float distance;

	public Plane2(Vector2 normal, Vector2 point)
	{
		this.normal = normal;
		distance = normal.x * point.x + normal.y * point.y;
	}

	/// <summary>Signed distance of the point from the line, positive on the side the normal points to.</summary>
	public float Distance(Vector2 point)
	{
		return normal.x * point.x + normal.y * point.y - distance;
	}
}
