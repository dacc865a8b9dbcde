/*
 * Holds inspector-set options for one cover point, plus two non-serialized runtime fields,
 * playerObj and playerActivated, which Unity does not save with the scene.
 */
using UnityEngine;

public sealed class CoverPointPositioner : MonoBehaviour
{
	[System.NonSerialized]
	public Player playerObj;
	[System.NonSerialized]
	public bool playerActivated = false;
	public bool rightHandCover = false;
	public bool standingCover = false;
	
	public bool noCover = false;
	public bool view1stPerson = false;
	public bool inactivePlayer = false;
	public int coverAnimType = 0;
	public int coverAnimTypeFemale = -1;
	public bool forceFirstFrameRender = false;
	
	public bool forceToDefaultWeapon = false;
	
	
	public float activatePlayerNormalisedTime = 0.75f;
	public bool usePlayerActivationTime = false;
	public float GetActivatePlayerNormalisedTime()
	{
		// Clamped to 0..1, so an inspector value of 1.3 reads as 1.
		return Mathf.Clamp(activatePlayerNormalisedTime, 0f, 1f);
	}
}
