/*
 * Each frame sets the _MainTex offset of a material to UV. The material comes from target, or from
 * this object when target is unset, and is either a per-renderer instance or the shared material.
 */
using UnityEngine;

public class AnimateUV : MonoBehaviour
{
	public GameObject target;
	
	public Vector2 UV ;
	
	Material myMaterial ;
	
	public bool sharedMaterial = false ;

	void Awake()
	{
		if ( target == null ) 
		{
			if ( !sharedMaterial ) 
			{
				myMaterial = gameObject.renderer.material ;
			} 
			else 
			{
				myMaterial = gameObject.renderer.sharedMaterial ;
			}
		} 
		else 
		{
			if ( !sharedMaterial ) 
			{
				myMaterial = target.renderer.material ;
			} 
			else 
			{
				myMaterial = target.renderer.sharedMaterial ;
			}
		}
	}

	void Update()
	{
		myMaterial.SetTextureOffset("_MainTex", UV );
	}

}
