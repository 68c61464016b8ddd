/*
 * Scrolls one shared texture across the scene's OverlayObjects. Update retries Init each frame
 * until at least one exists. Init shifts each mesh's UVs by scale times one world coordinate minus
 * scew times the other, then zeroes the shared offset. Later frames advance that offset and wrap
 * it.
 */
using UnityEngine;

public class TrackSelectOverlays : MonoBehaviour
{
	public float	scale			= 0.4f;
	public float	scew			= 0.2f;
	public float	animationSpeed	= 0.6f;
	public bool		horizontal		= true;
	public float	delayTime		= 0.0f;
	private float	delayTimer		= 0.0f;
	private bool	initialized		= false;

	private Material		sharedMaterial;
	private OverlayObject[]	meshObjects;

	private void Init()
	{
		meshObjects = FindObjectsOfType<OverlayObject>();
		if (meshObjects.Length > 0)
		{
			// Only the first overlay's material is animated.
			sharedMaterial = meshObjects[0].renderer.sharedMaterial;

			foreach(OverlayObject o in meshObjects)
			{
				MeshFilter meshFilter = o.GetComponent<MeshFilter>();
				// Reading mesh gives this object its own mesh instance, so the UV shift does not
				// touch the shared asset.
				Mesh mesh = meshFilter.mesh;

				Vector2[] uv = mesh.uv;
				for(int i=0; i<uv.Length; ++i)
				{
					if (horizontal)
					{
						// Example: at x 10, y 5 with scale 0.4 and scew 0.2, u shifts by 4 - 1 =
						// 3.
						uv[i].x -= (o.transform.position.x * scale - o.transform.position.y * scew);
					}
					else
					{
						uv[i].y -= (o.transform.position.y * scale - o.transform.position.x * scew);
					}
				}
				mesh.uv = uv;
			}

			sharedMaterial.SetTextureOffset("_MainTex", Vector2.zero);
			initialized = true;
		}
	}

	private void OnEnable()
	{
		delayTimer = delayTime;
	}

	private void Update()
	{
		if (delayTimer > 0.0f)
		{
			delayTimer -= Time.deltaTime;
		}
		else if (initialized)
		{
			Vector2 offset = sharedMaterial.GetTextureOffset("_MainTex");

			if (horizontal)
			{
				offset.x += animationSpeed * Time.deltaTime;
				// Passing ±1 restarts the pause, and truncation then wraps the value, so 1.05
				// becomes 0.05.
				if (offset.x < -1.0f || offset.x > 1.0f) { delayTimer = delayTime; }
				offset.x -= (int)offset.x;
			}
			else
			{
				offset.y += animationSpeed * Time.deltaTime;
				if (offset.y < -1.0f || offset.y > 1.0f) { delayTimer = delayTime; }
				offset.y -= (int)offset.y;
			}

			sharedMaterial.SetTextureOffset("_MainTex", offset);
		}
		else
		{
			Init();
		}
	}
}
