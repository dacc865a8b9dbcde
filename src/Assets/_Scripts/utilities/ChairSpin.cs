using UnityEngine;

public sealed class ChairSpin : MonoBehaviour
{
	public float Speed = 50.0f;
	
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if ( Speed > 2.0f ) 
		{
			// Decays 1% per frame, so the slowdown depends on frame rate. From 50 it takes about
			// 320 frames to fall below 2.
			Speed *= 0.99f;
			transform.Rotate( Vector3.up, Time.deltaTime * Speed ) ;
		}
		else
		{
			enabled = false;
		}
	}
	
    void WobbleCar(HitInfo hitInfo)
    {
		// Each hit adds 50 and restarts Update if it had stopped.
		Speed = Speed + 50.0f;
		
        enabled = true;
    }
}
