using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class TrackBlock : MonoBehaviour
{
	/// <summary>
	/// One kind of placed block (ring or wall): its candidate meshes, the mesh currently chosen,
	/// and the slope and height limits a spot must meet.
	/// </summary>
	private class Doodad
	{
		public List<Mesh> meshes = new List<Mesh>();
		public List<Mesh> sponsorMeshes = new List<Mesh>();

		public Mesh mesh;

		// For generating mesh positions
		public float maxHeightDiff;
		private float minNormalY;
		public float maxAngle
		{
			set
			{
				// sin(90° + a) equals cos(a), so this is the smallest normal.y allowed. For
				// example, 60° gives 0.5 and 5° gives about 0.996, so rings need nearly flat
				// ground.
				minNormalY = Mathf.Sin(Mathf.Deg2Rad * (90f + value));
			}
		}
		public bool IsAngleAllowed(Plane2 plane)
		{
			return (plane.normal.y > minNormalY);
		}
		public float	extentX;
		public int		extentPoints;
		public Vector3	scale;
		public void AddMesh(Track track, Mesh mesh, float scale, bool sponsor)
		{
			if (sponsor)
				sponsorMeshes.Add(mesh);
			else
				meshes.Add(mesh);

			// The last mesh added sets the scale and extents for every mesh of this type, so all
			// meshes of one type should share the same size.
			this.scale = new Vector3(scale, scale, scale);
			extentX = scale * mesh.bounds.extents.x;
			// Half-width in heightmap columns, rounded up. For example, extentX 1.2 with a column
			// spacing of 0.5 gives 3 columns on each side.
			extentPoints = Mathf.CeilToInt(extentX / track.scale.x);
			this.mesh = mesh;
		}
		public void SelectRandomMesh(bool useSponsors)
		{
			// Falls back to the plain meshes when there are no sponsor meshes, so meshes must hold
			// at least one entry.
			if (useSponsors && sponsorMeshes.Count > 0)
				mesh = sponsorMeshes[Random.Range(0, sponsorMeshes.Count)];
			else
				mesh = meshes[Random.Range(0, meshes.Count)];
		}
	}
		
	/// <summary>
	/// Walks along the track and places runs of blocks. Every placement makes two copies, one under
	/// the near root and one under the far root, and each root is then statically batched.
	/// </summary>
	static public void BuildBlocks(Track track, int seed)
	{
		Object prefab = GameResources.LoadPrefab("Stadium/TrackBlock");
		// How frequent are the pairs
		float pairSpacing = 0.75f;
		// Chance of 2nd pair in a set appearing
		float pairChance = 0.5f;
		// Chance of a random pair without preceeding wall appearing
		float randomChance = 0.3f;
		// Min number of diameter lengths between grids
		int minRepeats = 1;
		// Max number of diameter lengths between grids
		int maxRepeats = 3;
		// Distance from center of lane of background walls
		float wallZ = -track.driveAreaWidth + 1f;
		// Distance from center of lane of background rings
		float ringZ = -1f;
		// Min number of repeats in a grid
		int minRandomRepeats = 3;
		// Max number of repeats in a grid
		int maxRandomRepeats = 12;

		// Doodad types 
		Doodad[] doodads = new Doodad[2];
		for (int i = 0; i < doodads.Length; ++i)
		{
			doodads[i] = new Doodad();
		}


		// Wall
		doodads[1].maxHeightDiff = 0.85f;
		doodads[1].maxAngle = 60f;
		// Ring
		doodads[0].maxHeightDiff = 0.1f;
		doodads[0].maxAngle = 5f;

		UIAtlas atlas = GameResources.LoadAtlas("Atlases/stadium");
		atlas.SetTextureQuality();

		// Load default meshes		
		Mesh mesh = GameResources.LoadMesh("Stadium/TrackBlockMesh");
		Mesh meshCylinder = GameResources.LoadMesh("Stadium/TrackCylinderMesh");
		Mesh meshWall = GameObject.Instantiate(mesh) as Mesh;
		Mesh meshWallRed = GameObject.Instantiate(mesh) as Mesh;
		Mesh meshRing = GameObject.Instantiate(meshCylinder) as Mesh;

		SetAtlasTexCoords(meshWall, "box_blue", atlas);
		SetAtlasTexCoords(meshWallRed, "box_red", atlas);
		SetAtlasTexCoords(meshRing, "cylinder_blue", atlas);

		doodads[1].AddMesh(track, meshWall, 0.7f, false);
		doodads[1].AddMesh(track, meshWallRed, 0.7f, false);
		doodads[0].AddMesh(track, meshRing, 0.8f, false);

		// The sponsor variant is picked with a clock seed. Reseeding with the given seed
		// afterwards keeps the layout below reproducible for the same seed.
		Random.seed = (int)System.DateTime.Now.Ticks;

		string sponsor = null;
		int maxWallSponsorCount = 0;
		int maxRingSponsorCount = 0;

		sponsor = null;
		maxWallSponsorCount = 1;
		maxRingSponsorCount = 1;
		if (sponsor != null)
		{
			if (maxWallSponsorCount > 0)
			{
				Mesh sponsorMesh = GameObject.Instantiate(mesh) as Mesh;
				int index = 1 + Random.Range(0, maxWallSponsorCount);
				SetAtlasTexCoords(sponsorMesh, sponsor + "_box_v" + index, atlas);
				doodads[1].AddMesh(track, sponsorMesh, 0.7f, true);
			}
			if (maxRingSponsorCount > 0)
			{
				Mesh sponsorMesh = GameObject.Instantiate(meshCylinder) as Mesh;
				int index = 1 + Random.Range(0, maxRingSponsorCount);
				SetAtlasTexCoords(sponsorMesh, sponsor + "_cylinder_v" + index, atlas);
				doodads[0].AddMesh(track, sponsorMesh, 0.8f, true);
			}
		}

		Random.seed = seed;

		// Doodad creation continues ..
		Plane2 plane = new Plane2();
		Vector2 planePoint = new Vector2();
		Vector2 planeNormal = new Vector2();
		Vector2 ptTmp = new Vector2();

		TrackBlock b = null;
		TrackBlock bb = null;

		// Near space
		GameObject batchRoot1 = new GameObject("BatchRoot Near");
		batchRoot1.transform.parent = track.transform;
		batchRoot1.transform.localScale = Vector3.one;

		// Far space
		GameObject batchRoot2 = new GameObject("BatchRoot Far");
		batchRoot2.transform.parent = track.transform;
		batchRoot2.transform.localScale = Vector3.one;

		// Keep ref to objects to remove if there aren't enough grids to even out
		List<GameObject> batchRoot1_children = new List<GameObject>();
		List<GameObject> batchRoot2_children = new List<GameObject>();

		// Hack to use shared material instead of creating instances for rendering
		// reasons (trails)
		Material mat1 = (prefab as GameObject).renderer.sharedMaterial;
		// Changing a sharedMaterial changes it for every renderer using the prefab's material, not
		// just these blocks.
		mat1.renderQueue = 3035;
		mat1.mainTexture = atlas.texture;
		// A separate copy, so the far blocks can use their own render queue.
		Material mat2 = new Material(mat1);
		mat2.renderQueue = 2457;
		mat2.mainTexture = atlas.texture;

		// Initial selection
		for (int i = 0; i < doodads.Length; ++i)
			doodads[i].SelectRandomMesh(true);

		// The int overload excludes the upper bound, so the first run has 7 or 8 slots.
		int repeats = Random.Range(7, 9);
		int countdown = repeats;
		for (float pos = 10f; pos < track.actualLength; )
		{
			if (countdown > 0)
			{
				bool success = false;
				for (int i = 0; i < doodads.Length; ++i)
				{
					// Rings only go on the first, middle or last slot of a run, and only with
					// randomChance. For example, repeats 8 allows countdown 8, 4 and 1. Runs of 5
					// or 6 allow only the ends, and shorter runs never get a ring. A skipped ring
					// falls through to a wall.
					if (i == 0)
					{
						// Patch for quality control, because items at end/start of grid
						// are a bit 'special'
						if (repeats >= 7)
						{
							if (countdown != repeats && countdown != (repeats + 1) / 2 && countdown != 1)
								continue;
						}
						else if (repeats >= 5)
						{
							if (countdown != repeats && countdown != 1)
								continue;
						}
						else
						{
							continue;
						}
						if (Random.value > randomChance)
						{
							continue;
						}
					}

					// Point is in center
					planePoint.x = pos + doodads[i].extentX;
					// Stops trying every type once the block centre would pass the track end.
					if (planePoint.x > track.actualLength)
						break;
					planePoint.y = track.GetInterpolatedHeightAt(planePoint.x);

					// Test height
					plane = track.GetPlaneAt(planePoint.x);

					// Test angle
					if (!doodads[i].IsAngleAllowed(plane))
						continue;

					// Get points
					int indexLo = Mathf.RoundToInt(pos / track.scale.x) - doodads[i].extentPoints;
					int indexHi = indexLo + 2 * doodads[i].extentPoints;
					float maxDist = 0f;
					bool tooSteep = false;

					// Too steep tests
					for (int index = indexLo; index <= indexHi; ++index)
					{
						// Columns outside the heightmap are skipped, not clamped, so blocks near
						// the ends are tested on fewer points.
						if (index < 0 || index >= track.hmap.xsize)
							continue;
						track.GetPointAt(index, out ptTmp);
						float dist = Mathf.Abs(plane.Distance(ptTmp));
						if (dist > maxDist)
						{
							maxDist = dist;
							if (dist > doodads[i].maxHeightDiff)
							{
								tooSteep = true;
								break;
							}
						}
					}
					if (tooSteep)
						continue;

					// Seems fine .. make it !
					planeNormal.Set(plane.normal.y, -plane.normal.x);
					Quaternion rot = Math.ToRotation(planeNormal);

					b = Create(prefab, ref doodads[i], new Vector3(planePoint.x, planePoint.y, wallZ), rot, batchRoot1, atlas);
					bb = Create(prefab, ref doodads[i], new Vector3(planePoint.x, planePoint.y, ringZ), rot, batchRoot2, atlas);

					// Hack to use shared material instead of creating instances for rendering
					// reasons (trails)
					b.renderer.sharedMaterial = mat1;
					bb.renderer.sharedMaterial = mat2;

					// Moves to the right edge of the placed block; pairSpacing is added after a
					// success.
					pos = planePoint.x + doodads[i].extentX;
					success = true;
					break;
				}

				// Determine outcome
				if (success)
				{
					// Success .. next iteration
					pos += pairSpacing;
					countdown--;

					batchRoot1_children.Add(b.gameObject);
					batchRoot2_children.Add(bb.gameObject);
				}
				else
				{
					// Failure .. patch? next lap
					if (countdown == repeats - 1 && Random.value > pairChance)
					{
						Object.DestroyImmediate(b.gameObject);
						Object.DestroyImmediate(bb.gameObject);
					}
					countdown = 0;
				}
			}
			else
			{
				// Next lap, will contain random ring sets
				bool useSponsors = (pos > track.finishLinePosition - 20f && pos < track.finishLinePosition + 80f);

				// Select random mesh each time
				for (int i = 0; i < doodads.Length; ++i)
					doodads[i].SelectRandomMesh(useSponsors);

				// Start a new repeation
				repeats = Random.Range(minRandomRepeats, maxRandomRepeats + 1);
				countdown = repeats;
				// Position next ring (in theory) randomly at 1 or 3 diameter lengths + spacing
				pos += Random.Range(minRepeats, maxRepeats + 1) * 2 * doodads[1].extentX + pairSpacing;
			}
		}

		// Batch!
		StaticBatchingUtility.Combine(batchRoot1);
		StaticBatchingUtility.Combine(batchRoot2);
	}

	/// <summary>
	/// Maps the mesh UVs from 0..1 into the sprite's rect in the atlas. For example, a rect at x
	/// 0.25 with width 0.5 sends u = 1 to 0.75. This rewrites the UVs in place, which is why the
	/// callers pass instantiated mesh copies.
	/// </summary>
	static private void SetAtlasTexCoords(Mesh mesh, string texture, UIAtlas atlas)
	{
		UISpriteData atex = atlas.GetSprite(texture);
		Rect r = new Rect(atex.x, atex.y, atex.width, atex.height);
		r = NGUIMath.ConvertToTexCoords(r, atlas.texture.width, atlas.texture.height);
		Vector2[] uvs = mesh.uv;
		for (int i = 0; i < uvs.Length; ++i)
		{
			Vector2 uv = uvs[i];
			uv.x = r.x + uv.x * r.width;
			uv.y = r.y + uv.y * r.height;
			uvs[i] = uv;
		}
		mesh.uv = uvs;
	}

	/// <summary>
	/// Uses whatever mesh the doodad currently has selected. The object is marked static so
	/// StaticBatchingUtility can combine it.
	/// </summary>
	static private TrackBlock Create(Object prefab, ref Doodad doodad, Vector3 pos, Quaternion rot, GameObject root, UIAtlas atlas)
	{
		GameObject inst = GameObject.Instantiate(prefab) as GameObject;
		inst.name = prefab.name;

		MeshFilter filter = inst.GetComponent<MeshFilter>();
		filter.mesh = doodad.mesh;

		TrackBlock block = inst.GetComponent<TrackBlock>();
		Transform t = block.transform;
		t.parent = root.transform;
		t.localPosition = pos;
		t.localRotation = rot;
		t.localScale = doodad.scale;

		inst.isStatic = true;

		return block;
	}	
}
