/*
 * Scatters sprite doodads along a track as one batched layer, driven by a layer descriptor and a
 * random seed so that the same seed gives the same layout. Positions advance from the lap start by
 * jittered spacing. Spots outside the descriptor's height band, or too far from nearby track
 * heights, are skipped. In endless mode the first lap's doodads are copied forward one lap at a
 * time until the lap count is covered, then placement resumes, and at the end all sprites share
 * one material and are statically combined.
 */
using UnityEngine;

public class TrackDoodadLayer : MonoBehaviour 
{
	public class TrackDoodadDescriptor
	{
		public float angle;
		public UISpriteData sprite;
		public float size;
		public Vector2 anchor;
		/// <summary>
		/// Defaults: no sprite, angle 0, size 10 and a centred anchor.
		/// </summary>
		public TrackDoodadDescriptor()
			: this(null, 0f, 10f, new Vector2(0.5f, 0.5f))
		{
		}
		public TrackDoodadDescriptor(UISpriteData sprite, float angle, float size, Vector2 anchor)
		{
			this.sprite = sprite;
			this.angle = angle;
			this.size = size;
			this.anchor = anchor;
		}
	}
	
	public class TrackDoodadLayerDescriptor
	{
		public string name;
		public TrackDoodadLayer.TrackDoodadDescriptor[] doodadDescriptors;
		public UIAtlas atlas;
		// Layout instructions
		public float xStart;
		public float xEnd;
		public float xSpacing;
		public float xVariation;
		public float zMin;
		public float zMax;
		public float yMin;
		public float yMax;
		public float scaleMin;
		public float scaleMax;
		// Track spacing
		public float trackMinHeight;
		public float trackMaxHeight;
		public float trackMaxHeightDiff;
		public int trackHeightDiffChecks;
		public bool yRelativeToTrack;
		// Angle
		public float xAngle;
		/// <summary>
		/// The defaults leave the height band unbounded and trackHeightDiffChecks at 0, so no
		/// flatness test runs unless it is set.
		/// </summary>
		public TrackDoodadLayerDescriptor()
		{
			doodadDescriptors = null;
			atlas = null;
			xStart = 0f;
			xEnd = 0f;
			xSpacing = 30f;
			xVariation = 5f;
			zMin = 0f;
			zMax = 0f;
			yMin = 0f;
			yMax = 0f;
			scaleMin = 1f;
			scaleMax = 1f;
			trackMinHeight = float.MinValue;
			trackMaxHeight = float.MaxValue;
			trackMaxHeightDiff = float.MaxValue;
			trackHeightDiffChecks = 0;
			yRelativeToTrack = true;
			xAngle = 0f;
		}
	}
	
	protected class TrackDoodad
	{		
		public UISpriteData				sprite;
		public Vector3					pos;
		public Color					color;
		public float					scale;
		public int						type;
	}

	protected float xStart;
	protected float xSpacing;
	protected string descName;
	protected GameObject node;
	/// <summary>
	/// Counts the doodads placed so far, and is also the next free slot in the doodads array.
	/// </summary>
	protected int numDoodads;
		
	/// <summary>
	/// Samples checks track columns centred on xPos and fails if any height differs from yPos by
	/// more than trackMaxHeightDiff; with checks 4 it tests center-2 to center+1.
	/// </summary>
	private bool IsWithinHeightDiff(TrackDoodadLayerDescriptor desc, Track track, float xPos, float yPos)
	{
		int checks = desc.trackHeightDiffChecks;
		if (checks == 0)
		{
			return true;
		}
		
		int centerIndex = track.GetColumn(xPos);
		
		for (int i = 0; i < checks; i++)
		{
			int index = centerIndex + i - checks / 2;
			float trackY = track.GetHeightAt(index);
			float difference = Mathf.Abs(trackY - yPos);
			
			if (difference > desc.trackMaxHeightDiff)
			{
				return false;
			}
		}
		
		return true;
	}

	public void SetupTrackDoodadLayer(TrackDoodadLayerDescriptor desc, Track track, int randomSeed, bool endlessMode,
									  GameRenderQueue renderPriority // For endless mode tracks use the Highest queue to ensure render order, because previous tracks be higher
									 ,string shaderName)
	{
		Shader shader = Shader.Find(shaderName);

		descName = desc.name;
		
		// Seeds Unity's global generator so every Random call below repeats for the same seed.
		UnityEngine.Random.seed = randomSeed;
		
		float trackLength = track.actualLength - track.startLapPosition;
		// One slot per spacing step: a 1000-unit track with spacing 30 gives 34 slots and 34 loop
		// steps, each placing at most one doodad.
		int numDoodadsMax = Mathf.CeilToInt(trackLength / desc.xSpacing);
		TrackDoodad[] doodads = new TrackDoodad[numDoodadsMax];

		// The first position is the lap start plus desc.xStart plus a random amount up to one
		// spacing.
		xStart = track.startLapPosition + desc.xStart + UnityEngine.Random.Range(0f, desc.xSpacing);
		xSpacing = desc.xSpacing;

		float lapLength = track.lapLength + track.lapPadding;
		// End of the first lap including padding; crossing it in endless mode starts the replay.
		float endThreshold = track.startLapPosition + lapLength;
		bool replayed = false;

		int endlessPattern = 0;
		int replayCount = 0;		

		float xLast = xStart;
		float xDiffSum = 0f;

		Material material = null;

		for (int i = 0; i < numDoodadsMax; ++i)
		{
			doodads[i] = new TrackDoodad();
			
			// Replay from the start (if endless mode)
			if (replayed)
			{
				// The source lies one pattern length back, so each copy repeats a doodad from the
				// previous lap, moved one lapLength further.
				TrackDoodad src = doodads[numDoodads - endlessPattern];
				TrackDoodad dest = doodads[numDoodads++];
				
				dest.sprite = src.sprite;
				dest.pos = src.pos;
				dest.color = src.color;
				dest.scale = src.scale;
				dest.type = src.type;
				dest.pos.x += lapLength;
				// After the increment, numDoodads - 1 - endlessPattern is the source index; this
				// relies on the children being in the same order as the doodads array.
				Transform copy = (Object.Instantiate(transform.GetChild(numDoodads - 1 - endlessPattern).gameObject) as GameObject).transform;
				copy.parent = transform;
				copy.position = dest.pos;

				// Counts a lap each time a whole pattern has been copied. With 4 doodads per lap
				// and 3 laps, the trigger counts lap one and copying stops at 12 doodads, after
				// which spacing resumes from the last copy.
				if ((numDoodads % endlessPattern) == 0)
				{
					replayCount++;
					if (replayCount == track.numLaps)
					{
						replayed = false;
						xLast = dest.pos.x;
					}
				}
			}
			else
			{
				float trackY = track.GetInterpolatedHeightAt(xLast);
				// A rejected spot places nothing, but xLast still advances below.
				if (!(trackY < desc.trackMinHeight || trackY > desc.trackMaxHeight 
			    ||	!IsWithinHeightDiff(desc, track, xLast, trackY)))
				{
					TrackDoodad doodad = doodads[numDoodads];

					doodad.pos.x = xLast;
					doodad.pos.y = UnityEngine.Random.Range(desc.yMin, desc.yMax);
					doodad.pos.z = UnityEngine.Random.Range(desc.zMin, desc.zMax);
					if (desc.yRelativeToTrack)
					{
						doodad.pos.y += trackY;
					}
					doodad.scale = UnityEngine.Random.Range(desc.scaleMin, desc.scaleMax);
					doodad.color = Color.white;
					doodad.type = UnityEngine.Random.Range(0, desc.doodadDescriptors.Length);

					TrackDoodadDescriptor dd = desc.doodadDescriptors[doodad.type];
					doodad.sprite = dd.sprite;

					// Determine actual world size from desc
					float spriteAspect = (float)doodad.sprite.height / (float)doodad.sprite.width;
					// Width comes from the scale and the descriptor size, and height keeps the
					// sprite's aspect: a 64x128 sprite with size 10 and scale 1.5 gives 15 by 30.
					float width = doodad.scale * dd.size;
					float height = doodad.scale * dd.size * spriteAspect;

					Sprite sprite = Sprite.Create(desc.atlas, doodad.sprite);
					
					// Only the first sprite's material gets the shader and render queue; the rest
					// share it so batching can combine them.
					if (numDoodads == 0)
					{
						sprite.renderer.sharedMaterial.shader = shader;
						sprite.renderer.sharedMaterial.renderQueue = (int)renderPriority;
						material = sprite.renderer.sharedMaterial;
					}
					else
					{
						sprite.renderer.sharedMaterial = material;
					}

					sprite.anchorPoint = Vector2.zero;
					sprite.transform.parent = transform;
					sprite.transform.position = doodad.pos;
					sprite.size = new Vector2(width, height);

					sprite.ReMesh();
					numDoodads++;
				}
			}
			
			if (!replayed)
			{
				float xOffset = UnityEngine.Random.Range(-desc.xVariation, desc.xVariation);
				// xDiffSum holds the negated drift so far, so a negative sum makes this range pull
				// back and a positive one push forward, which keeps total drift near zero.
				xOffset += UnityEngine.Random.Range(0f, xDiffSum * 0.25f);
				xDiffSum -= xOffset;

				xLast += (desc.xSpacing + xOffset) * Platform.device.doodadSpacingMultiplier;

				// Replay starts once, only after the first lap has been passed with at least one
				// doodad, and the pattern is fixed to the doodads placed by then.
				if (endlessMode && replayCount == 0 && xLast > endThreshold && numDoodads > 0)
				{
					replayed = true;
					endlessPattern = numDoodads;
					replayCount++;
				}
			}
			
			// A positive xEnd stops placement early.
			if (desc.xEnd > 0f && xLast > desc.xEnd)
			{
				break;
			}
		}

		// Combines every child sprite into static batches under this object.
		StaticBatchingUtility.Combine(gameObject);
	}
}
