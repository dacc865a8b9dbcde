/*
 * Places a HUD object in front of a shared HUD camera from normalised screen coordinates, with
 * (0,0) at top-left and (1,1) at bottom-right. A left/centre/right and top/middle/bottom anchor
 * sets which edge of the object sits on that point. A scale sizes it as a fraction of screen width
 * or height, measured against its renderer bounds. Each frame Update picks layout 0 or 1 from the
 * mission's left-hand setting. When the screen size, inputs or layout have changed, it reapplies
 * the layout, then the anchors, then the position, and the position step caches the inputs so an
 * unchanged frame does no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HUD_3DHUDPositioner : MonoBehaviour
{	
	public bool debugForceUpdate = false;
	
	/// <summary>
	/// Static, so the first camera found is shared by every positioner.
	/// </summary>
	public static Camera HUDCamera = null;
	
	public float normalisedPositionX;
	public float normalisedPositionY;
	public float zOffset = 0f;
	public float normalisedScale = 0f;
	
	public enum LCR
	{
		Left,
		Centre,
		Right
	}
	public enum TMB
	{
		Top,
		Middle,
		Bottom
	}
 
 	public enum NormalisedScaleAxis
	{
		Horizontal,
		Vertical
	}
	public NormalisedScaleAxis normaliseScaleAxis;
 
	/// <summary>
	/// Compared in HUDNeedsUpdate and written only by UpdateHUDScreenPosition.
	/// </summary>
	private LCR PREVIOUSpositioningLCR;
	private TMB PREVIOUSpositioningTMB;
 	
 	public Vector3 anchorPosition = Vector3.zero;
	
	public Bounds HUDbounds;
	public Vector3 vOverlapAdjust;
	
	public Vector3 boundsOffset = Vector3.zero;
	
	protected bool foundHUDBounds;
 	
	private float prevNormalisedPositionX;
	private float prevNormalisedPositionY;
	private float prevNormalisedScale;
	
	private int screenWidth;
	private int screenHeight;
	
	private Vector3 worldTopLeft;
	private Vector3 worldBottomRight;

  	// layout system	
	public List<HUDPositionSettings> layouts = new List<HUDPositionSettings>();
	private int currentLayoutID = -1;
	private int previousLayoutID = -1;
	
	/// <summary>
	/// Once set to 0 or more this stays in force, since InitialiseLayout never sets it back to -1.
	/// </summary>
	public int forcedLayout = -1;
	public int debugForceLayoutID = -1;
	public LCR positioningLCR = LCR.Centre;
	public TMB positioningTMB = TMB.Middle;
	
	public Camera GetHUDCamera()
	{
		return HUDCamera;
	}
	
	public void InitialiseLayout(int useForcedLayout = -1)
	{
		// Remember what layout we were in to detect layout changes
		previousLayoutID = currentLayoutID;
		
		// A negative argument keeps whatever forced layout is already set.
		if( useForcedLayout >= 0 )
		{
			forcedLayout = useForcedLayout;
		}
		
		if(HUDManager.instance == null)
		{
			return;
		}
		
		// Layout 0 is used for right-hand play and layout 1 for left-hand play.
		currentLayoutID = (MonoSingletonAuto<MissionManager>.Instance.LeftHandOn == false ) ? 0 : 1;
		
		if( forcedLayout >= 0 )
		{
			// Check if you are in a layout set that forces a particular layout
 			currentLayoutID = forcedLayout;
 		}
 		 
 		if( layouts.Count == 0 )
		{
			// For objects that don't need these layout settings
			return;
		}
		
		// just to catch if L/R 0/1 have been added to the layout forcing set
		if( layouts.Count <= currentLayoutID )
		{
			currentLayoutID = 0;
		}
		

		// Whenever layouts exist, these values overwrite the anchor, position and scale fields.
		positioningLCR = layouts[currentLayoutID].PositioningLCR;
		positioningTMB = layouts[currentLayoutID].PositioningTMB;
		
		normalisedPositionX = layouts[currentLayoutID].normalisedPositionX;
		normalisedPositionY = layouts[currentLayoutID].normalisedPositionY;
		normalisedScale		= layouts[currentLayoutID].normalisedScale;
 	}

	void Start()
	{
		// -1 never matches a real screen size, so the first HUDNeedsUpdate returns true.
		screenWidth = -1;
		screenHeight = -1;
		
		if( !HUDCamera )
		{
			GameObject camGO = GameObject.Find("3DHUDCamera");
			if( camGO != null )
			{
				Camera [] cameras = camGO.GetComponentsInChildren<Camera>() ;
				
 				if( cameras.Length > 0)
				{
  					HUDCamera = cameras[0];
				}
			}
		}
		
		Transform [] children = gameObject.GetComponentsInChildren<Transform>(true) ;
		foreach(Transform child in children )
		{
			if(child.gameObject)
			{
				child.gameObject.layer = 14; // HUD layer
			}
		}
		
		// If there are no renderers yet, the bounds stay unfound and UpdateHUDScreenPosition tries
		// again.
		if( !foundHUDBounds)
		{
			CalculateHUDBounds();
			UpdateAnchors();
		}
	}

	private void UpdateAnchors()
	{
		// Anchor fractions are 0 for left or top, 0.5 for centre or middle, and 1 for right or
		// bottom.
		float x = 0.5f;
	    float y = 0.5f;
		
		if( positioningLCR == LCR.Left )
		{
			x = 0f;
		}
		else if( positioningLCR == LCR.Right )
		{
			x = 1f;
		}
		if( positioningTMB == TMB.Top )
		{
			y = 0f;
		}
		else if( positioningTMB == TMB.Bottom )
		{
			y = 1f;
		}

        // With extents (2,1): Left gives x 2, Right gives -2, Centre gives 0; Top gives y -1,
        // Bottom gives 1. The bounds offset is then subtracted and z cleared.
        anchorPosition.x = Mathf.Lerp( Mathf.Abs(HUDbounds.extents.x), -Mathf.Abs(HUDbounds.extents.x), x);
        anchorPosition.y = Mathf.Lerp(-Mathf.Abs(HUDbounds.extents.y),  Mathf.Abs(HUDbounds.extents.y), y);
		
		anchorPosition -= boundsOffset;
		anchorPosition.z = 0;
	}
	
	protected void CalculateHUDBounds()
	{
		Renderer [] children = gameObject.GetComponentsInChildren<Renderer>(true) ;

		// if automatic then calculate the collision volume based on thw bounds of renderers
		foreach(Renderer child in children )
		{
			// The flag is set on the first renderer even if it is ignored, so only an object with
			// no renderers stays unfound.
			foundHUDBounds = true;
			 
 			if( child.name.Contains("HUDBoundsIgnore") )
			{
				continue;
			}
			else if( child.name.Contains("Bounds"))
			{
				// A renderer named with "Bounds" (but not "HUDBoundsIgnore") alone defines the
				// bounds, discarding anything encapsulated before it, and its local position
				// becomes the anchor offset.
				HUDbounds = child.bounds;
				boundsOffset = child.transform.localPosition;
				return;
			}
			
			HUDbounds.Encapsulate( child.bounds );
		}	
		
		return;
	}
	
	protected virtual bool HUDNeedsUpdate()
	{
		if( debugForceUpdate )
			return true;
		
		// Update resets currentLayoutID from the hand setting before this check. So while a forced
		// layout differs from that value, the two layout IDs differ every frame and the update
		// runs each frame.
		if( Screen.width != screenWidth
		 || Screen.height != screenHeight
		 || prevNormalisedPositionX != normalisedPositionX
		 || prevNormalisedPositionY != normalisedPositionY
		 || prevNormalisedScale != normalisedScale
		 || PREVIOUSpositioningLCR != positioningLCR
		 || PREVIOUSpositioningTMB != positioningTMB 
		 || previousLayoutID != currentLayoutID )
		 {
		 	return true;
		 }
		 return false;
	}
	
	void Update()
	{
 		if( !HUDCamera && GameObject.Find("3DHUDCamera") != null )
		{
			HUDCamera = GameObject.Find("3DHUDCamera").GetComponent<Camera>();
		}
		
		// support for swapping L/R hand use
		currentLayoutID = (MonoSingletonAuto<MissionManager>.Instance.LeftHandOn == false ) ? 0 : 1;
		
		if( HUDNeedsUpdate() )
		{
 			InitialiseLayout();
 			UpdateAnchors();
			UpdateHUDScreenPosition();
		}
	}
	
	protected virtual void UpdateHUDScreenPosition()
	{
		// update the cached values
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		prevNormalisedPositionX = normalisedPositionX;
		prevNormalisedPositionY = normalisedPositionY;
		prevNormalisedScale = normalisedScale;
		
		PREVIOUSpositioningLCR = positioningLCR;
		PREVIOUSpositioningTMB = positioningTMB;
		
 		if( HUDCamera )
		{
			if( !foundHUDBounds )
			{
				CalculateHUDBounds();
				UpdateAnchors();
			}
			
			// set global position where origin is based at top left of camera render rect, and calculates the absolute top left and bottom right in world units
			// so objects are just positioned relative to the top left (and within the healthy bounds that you jusy need to change here
			float Z_DISTANCE = (HUDCamera.farClipPlane + HUDCamera.nearClipPlane) / 2 + this.zOffset;
 			// Screen y equal to the height is the top edge, so these are the world top-left and
 			// bottom-right corners at that depth.
 			worldTopLeft = HUDCamera.ScreenToWorldPoint( new Vector3( 0, screenHeight, Z_DISTANCE ));
			worldBottomRight = HUDCamera.ScreenToWorldPoint( new Vector3( screenWidth, 0, Z_DISTANCE ));
			
			// Calculate the position of the object in world space based on the normalised inputs
			Vector3 vPosition = worldTopLeft;
			
			// get the world space screen extents between top left and bottom right
			Vector2 vWorldExtents = (Vector2)(worldBottomRight - worldTopLeft);
			
			float scaleToUse = 1f;
 			Vector3 tempAnchorPosition = anchorPosition;
			
			if( foundHUDBounds )
			{
  				float fWidthBounds 		= Mathf.Abs( HUDbounds.extents.x ) * 2;
				float fHeightBounds 	= Mathf.Abs( HUDbounds.extents.y ) * 2;
  				
 				// The scale is the wanted share of the screen divided by the bounds size. A screen
 				// 20 units wide, normalisedScale 0.25 and bounds 2 wide give 2.5; the default
 				// normalisedScale of 0 gives scale 0.
 				if ( fWidthBounds > 0 && normaliseScaleAxis == NormalisedScaleAxis.Horizontal )
				{
 					float widthScreenExtent = vWorldExtents.x * normalisedScale;
 					scaleToUse = widthScreenExtent / fWidthBounds;

				}
				else if( fHeightBounds > 0 && normaliseScaleAxis == NormalisedScaleAxis.Vertical )
				{
 					// For an upright camera the world y extent from top to bottom is negative, so
 					// it is negated to get a positive height.
 					float heightScreenExtent = -vWorldExtents.y * normalisedScale;
					scaleToUse = heightScreenExtent / fHeightBounds;
				}
 				
				tempAnchorPosition.x /= vWorldExtents.x;
 				tempAnchorPosition.y /= -vWorldExtents.y;
				
				transform.localScale = new Vector3(scaleToUse, scaleToUse, 1);
			}
			
			tempAnchorPosition *= scaleToUse;
 			
			// At x 0.5 with a Left anchor, the centre lands half the scaled width to the right,
			// putting the left edge on the point. A Top anchor likewise puts the top edge on the
			// point.
			vPosition.x = worldTopLeft.x + vWorldExtents.x*( normalisedPositionX +  tempAnchorPosition.x ); 
			vPosition.y = worldTopLeft.y + vWorldExtents.y*( normalisedPositionY - tempAnchorPosition.y );
			vPosition.z = Z_DISTANCE; 
 			
 			Vector3 worldPos = transform.position + vPosition;
			worldPos.z = Z_DISTANCE;
 			
 			transform.position = vPosition;
		}
	}
	public Vector3 ScreenPos()
	{
		// Needs HUDCamera to be found first.
		Vector3 vPos = HUDCamera.WorldToScreenPoint( transform.position );
		return vPos;
	}
	
	public void GetScreenPositions ( ref Vector3 vTopLeft, ref Vector3 vBounds )
	{
		if( HUDCamera )
		{
			// vBounds is the screen-space difference from the bounds' min corner to their max
			// corner, taken at the current position.
			vTopLeft = HUDCamera.WorldToScreenPoint( HUDbounds.min + transform.position );
			vBounds = vTopLeft - HUDCamera.WorldToScreenPoint( HUDbounds.max + transform.position );
			// Subtracting the y difference moves the corner from the bottom edge to the top before
			// y is flipped to a top-left origin.
			vTopLeft.y -= vBounds.y;
			
			// invert y for screen space
			vTopLeft.y = Screen.height - vTopLeft.y;
		}
	}
}
