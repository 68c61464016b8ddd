using UnityEngine;

/// @brief	A category button of the customise screen: the icons it can show beside its label.
public class CustomizeCategoryButton : MonoBehaviour {
	public GameObject iconProColors;
	public GameObject iconBikeNumbers;
}
