/*
 * Each frame, copies this transform's local Euler angles onto MainGO's Rotation, which requires
 * MainGO to be set.
 */
using UnityEngine;

public class HUD_RotationController: MonoBehaviour
{
	public UIElement MainGO;
	
	void Start ()
	{
	}

	public void SetNewGO(UIElement newGO)
	{
		MainGO = newGO;
	}

	
	void Update () 
	{
		MainGO.Rotation = transform.localEulerAngles;
	}
}
