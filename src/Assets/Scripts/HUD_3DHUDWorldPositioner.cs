using System.Linq;
using UnityEngine;

/// <summary>
/// Each frame, works out a normalised screen position from a world point or tracked transform
/// through the main camera, then lets the base class place it on the HUD camera.
/// </summary>
public sealed class HUD_3DHUDWorldPositioner : HUD_3DHUDPositioner
{
	public Vector3 worldTargetPosition;
	public Vector3 worldTargetAdjust;
	public Transform trackObject;
	
	public float screenEdgeSafeFrameNormalised = 0.05f;
	public bool clampToScreenEdges;
	
	public bool pointToTargetIfClamped;
	public bool adjusted;
	public Vector3 screenPosAdjust;
	
	public bool autoUpdateFromWorldPos = true;
	
	public void Reset()
	{
		screenPosAdjust = Vector3.zero;
		worldTargetAdjust = Vector3.zero;
	}
	
	public void SetWorldTargetPositionAndUpdate( Vector3 newWorldTargetPosition, bool autoUpdate )
	{
		if( !foundHUDBounds )
		{
			CalculateHUDBounds();
		}
		
		if( !HUD_3DHUDPositioner.HUDCamera && GameObject.Find("3DHUDCamera") != null )
		{
			HUD_3DHUDPositioner.HUDCamera = GameObject.Find("3DHUDCamera").GetComponent<Camera>();
		}
		
		worldTargetPosition = newWorldTargetPosition;
		// Forces a world-based update for this call even when autoUpdate is false, then leaves the
		// flag as requested.
		autoUpdateFromWorldPos = true;
		UpdateHUDScreenPosition();
		autoUpdateFromWorldPos = autoUpdate;
	}
	
	protected override void UpdateHUDScreenPosition()
	{
		if( autoUpdateFromWorldPos)
		{
			// auto position me based on the world position
			UpdateScreenFromWorldPosition();
		}
		
		// Keep 2d based HUD positioning working too
		base.UpdateHUDScreenPosition();
	}
	
	/// <summary>
	/// Always true, so this object is laid out again every frame.
	/// </summary>
	protected override bool HUDNeedsUpdate()
	{
		// Auto update to track world position
		return true;
	}
	
	private void UpdateScreenFromWorldPosition()
	{
		if( HUD_3DHUDPositioner.HUDCamera && Camera.main )
		{
 			if( trackObject )
			{
				// A tracked object overrides any worldTargetPosition set directly.
				worldTargetPosition = trackObject.position + worldTargetAdjust;
			}
			
			Vector3 vScreenPos;
			
			// Get forward direction of camera
 			Vector3 forwardIndicator = Camera.main.transform.forward;
			
			// Get vector pointing to character
			Vector3 vecToCharacter = worldTargetPosition - Camera.main.transform.position;
			
			// Calc dot product.
 			// Dot gives you the cosine of the angle between them scaled by their length e.g. equal length
 			float dot = Vector3.Dot(forwardIndicator, vecToCharacter);
			
			// for some reason setting the y distance breaks things as well horizontal especially
			// so i'm now trying to cheat it by instead of just setting the distance, having the vecor always multiplied by the forwards
 
  			// If it's behind the camera, push it out a fixed distance from the camera
			if (dot > 0.0f)
			{
				// player is in front of you, work out distance normally
 				vScreenPos = Camera.main.WorldToScreenPoint( worldTargetPosition );
 			}
			else
			{
				// player is behind you, clamp it
 				// Cheat Method mega hack cheat extend the target vector until its length 1.5x the length of its dot product!
				Vector3 worldTargetClamped = worldTargetPosition - dot * Camera.main.transform.forward * 1.5f;
 				vScreenPos = Camera.main.WorldToScreenPoint( worldTargetClamped );
  			}

					
			// Get the normalised version of the x and y
			normalisedPositionX = vScreenPos.x / Screen.width;
			// Flipped so y runs top-down, matching the base positioner.
			normalisedPositionY = (Screen.height - vScreenPos.y) / Screen.height;
			
			// The adjustment is applied before clamping, so it cannot push the object past the
			// safe frame.
			normalisedPositionX += screenPosAdjust.x;
			normalisedPositionY += screenPosAdjust.y;
			
			adjusted = false;
			
			if( clampToScreenEdges )
			{
				// Clamping so we don't see the bar processing off the edge of the screen
 				float clampedScreenPosX = Mathf.Clamp(normalisedPositionX, screenEdgeSafeFrameNormalised, 1.0f - screenEdgeSafeFrameNormalised);
				
 				float clampedScreenPosY = Mathf.Clamp(normalisedPositionY, screenEdgeSafeFrameNormalised, 1.0f - screenEdgeSafeFrameNormalised);
				
 				bool clamped = ( clampedScreenPosX != normalisedPositionX || clampedScreenPosY != normalisedPositionY);
				float arrowAngle = 0.0f;
				if( pointToTargetIfClamped && clamped)
				{
					// Find the difference between them
					float xDiff =  normalisedPositionX - clampedScreenPosX;
 					float yDiff =  normalisedPositionY - clampedScreenPosY;
				
					// keep the rotation of the hud object pointing towards the real object position
					arrowAngle = 180.0f + Mathf.Atan2(xDiff, yDiff) *Mathf.Rad2Deg;
				}
	 			// Rotation goes back to zero whenever the object is not clamped or pointing is
	 			// off.
	 			Quaternion rot = Quaternion.Euler(0, 0, arrowAngle);
				transform.localRotation = rot;
 				
				normalisedPositionX = clampedScreenPosX;
				normalisedPositionY = clampedScreenPosY;
 			}
 		}
	}
}
