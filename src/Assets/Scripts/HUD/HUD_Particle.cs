/*
 * Launches a HUD sprite from its first-seen local position at a random angle, speed and scale on
 * each enable, then moves it every frame as gravity pulls it down.
 */
using UnityEngine;

public sealed class HUD_Particle : MonoBehaviour {
	
	public float Gravity = 1.0f;
	public float SpeedMult = 1.0f;
	public float RandomMult = 1.0f;
	
	private Vector3 OrigPos;
	private Vector3 RandomVect;
	
	private bool ResetPos;
	private bool OrigPosSet;
	
	public float InitialOffset;
	public float ScaleAdd;
	
	private Vector3 InitialVector;
	
	void OnEnable() {
		ResetPos = true;
		
		// Saved only once, so every re-enable starts from the same spot, not where the particle
		// stopped.
		if(!OrigPosSet) {
			OrigPos = transform.localPosition;
			OrigPosSet = true;
		}
		
		float TempRand = Random.Range(0.0f, 0.4f);
		
		// Roll 0.2 with both multipliers at 1 gives speed 0.55.
		TempRand = (0.35f + (TempRand * RandomMult)) * SpeedMult;
		
		RandomVect = new Vector3(0.0f, TempRand, 0.0f);
		
		Vector3 RandomAngles = new Vector3(0, 0, Random.Range(0.0f, 360.0f));
		RandomVect = Quaternion.Euler(RandomAngles) * RandomVect;
		
		InitialVector = new Vector3(0.0f, InitialOffset, 0.0f);
		InitialVector = Quaternion.Euler(RandomAngles) * InitialVector;
		
		float TempScale = Random.Range(0.035f, 0.075f) + ScaleAdd;
		transform.localScale = new Vector3(TempScale, TempScale, 1.0f);
		
		Update();
	}
	
	void Update () {
		if(ResetPos) {
			ResetPos = false;
			transform.localPosition = OrigPos + InitialVector;
		}
		
		// Vertical speed drops by Gravity per second, bounded at -1.
		RandomVect.y = ZALVATIA.Math.Max(RandomVect.y - Gravity * Time.deltaTime, -1.0f);
		
		transform.localPosition = transform.localPosition + (RandomVect * Time.deltaTime);
	}
}
