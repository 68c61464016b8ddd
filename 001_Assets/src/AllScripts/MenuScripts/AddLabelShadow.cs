/*
 * Gives a UILabel a black drop shadow by creating a child UILabel that uses shadowFont and sits at
 * the given offset. Start copies the source label's size, text and layout onto the shadow one
 * depth lower, so it draws behind. This copy happens only once, so later text changes are not
 * mirrored.
 */
using UnityEngine;

public class AddLabelShadow : MonoBehaviour
{
	public Vector3 offset = new Vector3(2.5f,-2.5f, 0);	
	public Font shadowFont;

	UILabel uiLabel;
	UILabel shadowLabel;
	
	void Start()
	{
		uiLabel = gameObject.GetComponent<UILabel>();
		
		if (!shadowLabel)
			CreateShadow();
		UpdateShadow();
	}

	void CreateShadow()
	{
		GameObject newChild = new GameObject();
	
		shadowLabel = newChild.AddComponent<UILabel>();
		shadowLabel.trueTypeFont = shadowFont;
		shadowLabel.name = uiLabel.name+"_Shadow";
		shadowLabel.gameObject.layer = uiLabel.gameObject.layer;
		shadowLabel.rawPivot = uiLabel.rawPivot;
		shadowLabel.transform.parent = gameObject.transform;

		shadowLabel.transform.localScale = Vector3.one;
		shadowLabel.transform.localPosition = Vector3.zero;
		shadowLabel.transform.localRotation = Quaternion.identity;	
		
		// The default offset of (2.5, -2.5, 0) places the shadow to the right of and below the
		// label.
		shadowLabel.transform.localPosition += offset;
	}	
	
	void UpdateShadow()
	{
		if (uiLabel && shadowLabel)
		{
			shadowLabel.fontSize  = uiLabel.fontSize;
			shadowLabel.alignment = uiLabel.alignment;
			shadowLabel.maxLineCount = uiLabel.maxLineCount;
			shadowLabel.height = uiLabel.height;
			shadowLabel.width = uiLabel.width;
			shadowLabel.text = uiLabel.text;
			shadowLabel.pivot = uiLabel.pivot;
			shadowLabel.depth = uiLabel.depth - 1;
			shadowLabel.color = Color.black;
		}
		else
		{
			Debug.Log ("AddLabelShadow couldn't find UILabels: "+gameObject.name);
		}
	}
}
