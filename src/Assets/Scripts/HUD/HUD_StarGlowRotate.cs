/*
 * Spins this object about its local z axis at RotVal degrees per second.
 */
using UnityEngine;

public sealed class HUD_StarGlowRotate : MonoBehaviour 
{
	public float RotVal;
	
	void Start () 
	{
	
	}

	void Update () 
	{
		transform.Rotate(0, 0, Time.deltaTime * RotVal);
	}
}
