/*
 * Animates a division gauge. StartGauge resets the needle to maxRotate and stores the division as
 * a fraction of the last index. Update waits half a second and plays the rev-up animation.
 * RevComplete then either plays the max animation or lets Update ease the needle toward the angle
 * for that fraction.
 */
using UnityEngine;

public class DivisionGauge : MonoBehaviour {
	public Transform gaugeSprite;
	public float minRotate = 95;
	public float maxRotate = -85;
	private Animation gaugeAnim;
	private float divisionIncrement;
	private float timer = 0.5f;
	private bool moveToRotation = false;
	private Quaternion rotateTo;
	// Use this for initialization
	void Start () {
		gaugeAnim = GetComponent<Animation>();
	}
	
	// Update is called once per frame
	void Update () {
		if(timer > 0){
			timer -= Time.deltaTime;
		}else if(timer < 0){
			gaugeAnim.Play("Division Gauge RevUp");
			timer = 0;
		}else if(moveToRotation){
			// The step shrinks with the remaining angle, giving an ease-out. With 180 degrees left
			// and a deltaTime of 0.02, the needle moves 5 degrees.
			float rotateSpeed = (Quaternion.Angle(gaugeSprite.rotation, rotateTo) / 360 )  * 500 * Time.deltaTime;
			
			gaugeSprite.rotation = Quaternion.RotateTowards(
                gaugeSprite.rotation, 
                rotateTo, 
                rotateSpeed);
			
			if(gaugeSprite.rotation == rotateTo){
				moveToRotation = false;
			}
		}
	}
	
	public void StartGauge(int division){
		gaugeSprite.localEulerAngles = new Vector3(0, 0, maxRotate);
		// With five divisions, division 2 gives 2 / 4 = 0.5.
		divisionIncrement = (float)division / (Divisions.instance.divisions.Count -1);
		timer = 0.5f;
		moveToRotation = false;
		
		
		
	}
	
	public void RevComplete(){
		if(divisionIncrement >= 0.999f){
			gaugeAnim.Play("Division Gauge Max");
		}else{
			
			// With a fraction of 0.5 and the default limits, Lerp from -85 to 95 gives 5 degrees.
			float rotateTo = Mathf.Lerp(maxRotate,  minRotate, divisionIncrement );
			this.rotateTo = Quaternion.Euler(0,0,rotateTo);
			moveToRotation = true;
			
		}
		
	}
}
