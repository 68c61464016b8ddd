/*
 * Displays a bike, with or without a rider or as a silhouette, as a menu-layer object built from a
 * ReplayBikeNode. Create stores the skin and flags before ResetBikeNode builds the node. SetPose
 * fixes the frame that LateUpdate redraws each frame, with wheel angles taken from the object's x
 * position.
 */
using BinaryStream;
using System.Collections.Generic;
using UnityEngine;

public class MenuBike : MonoBehaviour
{
	public ReplayBikeNode bikeNode;

	public BikeSkin skin;

	bool showRider;
	bool isSilhouette;

	BikePose pose;

	public static MenuBike Create(BikeSkin skin, bool showRider, bool isSilhouette, float scale)
	{

		var go = new GameObject();
		go.name = "Bike";
		var menuBike = go.AddComponent<MenuBike>();

		menuBike.skin = skin;

		menuBike.showRider = showRider;
		menuBike.isSilhouette = isSilhouette;
		menuBike.ResetBikeNode();

		go.transform.localScale = scale * Vector3.one;

		go.layer = GameObjectLayers.Menu;

		return menuBike;
	}

	public void ResetBikeNode()
	{
		// An existing node's GameObjects are destroyed before a new one is built, so repeated
		// resets don't stack child objects.
		if (bikeNode != null)
		{
			var children = new List<GameObject>();
			foreach (Transform child in transform)
				children.Add(child.gameObject);

			children.ForEach((child) => Destroy(child));
		}

		bikeNode = new ReplayBikeNode(transform, skin, showRider);
		bikeNode.SetRenderQueue(3999);

		Setup();

		if (isSilhouette)
			bikeNode.spriteMaterial.shader = Resources.Load<Shader>("Materials/Alpha Blend Shader No Depth Test Silhouette");
	}

	void Setup()
	{
		bikeNode.SetRenderQueue(3999);
		// Every sprite child is reset to unit scale and the Menu layer, which Create and SetSkin
		// both rely on after rebuilding sprites.
		for (var i = 0; i < bikeNode.spriteParent.childCount; i++)
		{
			var child = bikeNode.spriteParent.GetChild(i);
			var scale = 1.0f;
			child.localScale = new Vector3(scale, scale, scale);

			var go = child.gameObject;
			go.layer = GameObjectLayers.Menu;
		}
	}

	public void SetPose(BikePose pose)
	{
		this.pose = pose;
		pose.frame.rearWheel.angVel = pose.frame.frontWheel.angVel = 0;
		bikeNode.UpdateGraphics(pose.frame);
	}


	void Update()
	{
		bikeNode.Update();
	}
	
	void LateUpdate()
	{
		// The wheels turn one full revolution backwards per unit of x travel: x = 0.5 gives -π.
		bikeNode.rearWheelAngle = bikeNode.frontWheelAngle = -transform.position.x * 2 * Mathf.PI;
		bikeNode.UpdateGraphics(pose.frame);
	}

	public void SetSkin(BikeSkin skin, bool isSilhouette)
	{
		bikeNode.LoadSkin(skin, true);
		Setup();

		if (isSilhouette)
		   bikeNode.spriteMaterial.shader = Resources.Load<Shader>("Materials/Alpha Blend No Depth Test Silhouette");
	}

	public void SetRenderOrderTarget(UIWidget target)
	{
		// The render queue is copied from the target widget's draw call material so the bike sorts
		// with that UI; with no draw call or material it keeps its current queue.
		if (target != null && target.drawCall != null)
		{
			MeshRenderer targetRenderer = target.drawCall.GetComponent<MeshRenderer>();
			if (targetRenderer && targetRenderer.sharedMaterial)
			{
				bikeNode.SetRenderQueue(targetRenderer.sharedMaterial.renderQueue);
			}
		}
	}
}
