/*
 * At start, sizes this object to the area that the 3DHUDCamera sees at the midpoint between its
 * near and far clip planes. If no such camera exists, the scale is left alone.
 */
using UnityEngine;

public sealed class HUD_ScaleToScreen : MonoBehaviour 
{
	
	void Start () 
	{   
		Camera hudCamera = null;
       	if(GameObject.Find("3DHUDCamera") != null) {
			hudCamera = GameObject.Find("3DHUDCamera").GetComponent<Camera>();
		}
		
		if(hudCamera) 
		{
			float depth   = (hudCamera.farClipPlane + hudCamera.nearClipPlane)/2.0f;
			Vector3 bl      = hudCamera.ScreenToWorldPoint(new Vector3(0.0f, Screen.height, depth));
	        Vector3 tr      = hudCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0.0f, depth));
	        // The difference between the two opposite screen corners, projected to world space,
	        // gives the width and height at that depth.
	        Vector2 w       = (Vector2)(tr - bl);
	        transform.localScale = new Vector3(w.x, w.y, 1.0f);
		}
	}
	
	void Update () 
	{
	}
}
