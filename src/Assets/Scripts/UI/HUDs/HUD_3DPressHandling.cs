/*
 * Turns a 3D HUD object into a mouse button: every frame it projects pressExtentsObject's renderer
 * bounds through the "3DHUDCamera" into a screen rectangle, tests the mouse against it and raises
 * click, release and leave events from press, drag and release transitions. Each transition also
 * plays a named range on an instantiated press-react prefab and swaps border sprite and colours
 * between up and down states. A static list shared by all instances records which buttons the
 * mouse is over, so mouseOverButton() reports whether any button is hovered.
 */
using UnityEngine;
using System.Collections.Generic;


public sealed class HUD_3DPressHandling : MonoBehaviour, IPauseable
{

	public enum	HUDInteractType
	{
		Pressed	= 0,
		Swiped,
	};

	//EVENTS
	public event System.Action<HUD_3DPressHandling> onClickEvent;
    public event System.Action<HUD_3DPressHandling> onReleaseEvent;
    public event System.Action<HUD_3DPressHandling> onLeaveEvent;
    public event System.Action<HUD_3DPressHandling> onSwipeEvent;

	/// <summary>
	/// Timeline range names played on the press-react object; an empty name falls back to
	/// buttonOffRange.
	/// </summary>
	public string buttonPressRange = "ButtonPress";
	public string buttonFailRange = "ButtonFail";
	public string buttonSuccessRange = "ButtonSuccess";
	public string buttonOffRange = "ButtonOff";

	public float swipeDistanceNormalised = 0.5f;
    public float swipeTimeSeconds = 1f;

	public GameObject pressReactPrefab;
	private GameObject pressReactObj;
	private ZALVATIA.TimelineController pressReactTimeline;

    /// <summary>
    /// Its Renderer bounds define the clickable area; without it or the HUD camera pressRect keeps
    /// its last value, which starts as an empty rectangle.
    /// </summary>
    public GameObject	pressExtentsObject;
	private Rect		screenBounds;
	
	private bool		buttonPressedOnTarget;
	private Rect		pressRect;
	
	private Camera		HUDCamera;

	private string hudBorderUp = string.Empty;
	private string hudBorderDown = string.Empty;

	public bool debugDrawExtents;
	
	/// <summary>
	/// The current and previous frame hit results are compared to detect the mouse entering or
	/// leaving the rectangle.
	/// </summary>
	public bool mouseInPressRect;
	public bool previousFramemouseInPressRect;
	
	//borders
	public bool updateBorders;

	public bool isPaused;
	public bool disableOnPause = true;

	private HUD_BorderDrawer hudBorder;

	public UIBorder BorderPressed0;
	public UIBorder BorderPressed1;
	
	private Color BorderPressed0_Col_Up;
	private Color BorderPressed0_Col_Down;
	
	private Color BorderPressed1_Col_Up;
	private Color BorderPressed1_Col_Down;

	/// <summary>
	/// Shared across every instance; a button is added when the mouse enters its rectangle and
	/// removed when it leaves or the object is disabled.
	/// </summary>
	private static List<HUD_3DPressHandling> mouseOverList = new List<HUD_3DPressHandling>();
	public static bool mouseOverButton()
	{
		return mouseOverList.Count > 0;
	}

	/// <summary>
	/// With disableOnPause the object is deactivated, and OnDisable then drops it from the hover
	/// list.
	/// </summary>
	public void OnPause(bool doPause)
	{
		isPaused = doPause;
		
		// normal pause behaviour - hide things rather than leaving them accessible
		if (disableOnPause) 
        {
			gameObject.SetActive(!doPause);
		}
	}
	
	public void OnDestroy()
	{
		// reset all listeners
		ResetAllEvents();
	}

    /// <summary>
    /// Clears every subscriber; callers such as the pause HUD call this before adding their own
    /// listener so a handler is never added twice.
    /// </summary>
    public void ResetAllEvents()
    {
        onClickEvent = null;
        onReleaseEvent = null;
        onLeaveEvent = null;
        onSwipeEvent = null;
    }

	/// <summary>
	/// Adds only when absent and removes only when present, so the list never holds the same button
	/// twice.
	/// </summary>
	void UpdateOverList(bool Add)
	{
		if (mouseOverList.Contains(this))
		{
			if (Add)
				return;

			mouseOverList.Remove(this);
		}
		else
		{
			if (Add)
				mouseOverList.Add(this);
			
			return;
		}
	}

	// Use this for initialization
	void Start()
	{
		InitBorders();
		InitPressReactObject();
	}

	void InitPressReactObject()
	{
		if (pressReactPrefab != null && pressReactObj == null)
		{
			// The instance is parented at local zero with unit scale and starts in the off range.
			pressReactObj = (GameObject) GameObject.Instantiate(pressReactPrefab); 
			if (pressReactObj)
			{
				pressReactObj.transform.parent = transform;
				pressReactObj.transform.position = Vector3.zero;
				pressReactObj.transform.localPosition = Vector3.zero;
				
				pressReactObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				
				pressReactTimeline = pressReactObj.GetComponent<ZALVATIA.TimelineController>();

				ActivateRange(buttonOffRange, buttonOffRange);
			}
		}
	}

	void OnDisable()
	{
		UpdateOverList(false);
	}


	// Update is called once per frame
	void Update()
	{
		if (isPaused)
			return;

		Vector3	mousepos = Input.mousePosition;
		// Input.mousePosition counts y from the bottom of the screen; flipping it matches
		// pressRect, which is built with y counted from the top.
		mousepos.y = Screen.height - mousepos.y;

		if (!HUDCamera)
		{
			// Looked up by name each frame until a camera is found; until then the rectangle is
			// not recomputed.
			if(GameObject.Find("3DHUDCamera") != null)
				HUDCamera = GameObject.Find("3DHUDCamera").GetComponent<Camera>();
		}
		
		UpdateScreenBounds();
		mouseInPressRect	= (pressRect.Contains(mousepos));
	
		if (mouseInPressRect != previousFramemouseInPressRect)
		{
			UpdateOverList(mouseInPressRect);
		}
		
		// Press state machine: a press inside arms the button and clicks; releasing inside while
		// armed fires release, releasing outside fires leave. While held, dragging out fires leave
		// and dragging back in replays the press look without onClickEvent, so press, drag out,
		// drag in, release gives one click, one leave and one release event.
		if (Input.GetMouseButtonDown(0))
		{
			if (mouseInPressRect)
			{
				buttonPressedOnTarget = true;
				OnClick();
			}
			else
			{
				buttonPressedOnTarget = false;
			}
		}
		else if (!Input.GetMouseButton(0))
		{
			if (buttonPressedOnTarget && mouseInPressRect)
			{
				OnRelease();
			}
			else if (buttonPressedOnTarget)
			{
				OnLeave();
			}
			
			buttonPressedOnTarget = false;
		}
		else if (Input.GetMouseButton(0))
		{
			if (buttonPressedOnTarget && !mouseInPressRect && previousFramemouseInPressRect)
			{
				OnLeave();
			}
			else if (buttonPressedOnTarget && mouseInPressRect && !previousFramemouseInPressRect)
			{
				OnClick(false); // specialist case. DONT send a onClickEvent, as we are dragging a button to trigger this (we dont want a doubble trigger)
			}
		}
		
		previousFramemouseInPressRect = mouseInPressRect;
	}


	/// <summary>
	/// Plays range unless retriggering is off and it is already the active range; when there is no
	/// timeline or range is empty, it tries fallbackRange once with an empty fallback, so the
	/// recursion stops after one step.
	/// </summary>
	void ActivateRange(string range, string fallbackRange, bool allowRetrigger = true)
	{
		// eg "ButtonPress" etc
		if (pressReactTimeline && range != string.Empty)
		{
			if (allowRetrigger || pressReactTimeline.ActiveRange.identifier != range)
			{
				pressReactTimeline.PlayRange(range);
			}
		}
		else if (fallbackRange != string.Empty)
		{
			ActivateRange(fallbackRange, string.Empty); // try the fallback, marked to empty string to prevent possible infinite loops
		}
	}


	public void ForceDeactivate()
	{
		ActivateRange(buttonOffRange, buttonOffRange);
	}

	//EVENT CALLERS
	private void OnClick(bool sendClickEvent = true)
	{
		UpdateBorders(true);

		if (sendClickEvent && onClickEvent != null)
		{
			onClickEvent(this);
		}

		if (pressReactObj !=null)
		{
			pressReactObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}

		ActivateRange(buttonPressRange, buttonOffRange);
	}
	
    void OnLeave()
    {
		UpdateBorders(false);
        if (onLeaveEvent != null)
        {
            onLeaveEvent(this);
        }

		// Retriggering is off so repeated leaves do not restart a fail animation that is already
		// playing.
		ActivateRange(buttonFailRange, buttonOffRange, false);
    }

	void OnRelease()
	{
		UpdateBorders(false);
		if (onReleaseEvent != null)
		{
            onReleaseEvent(this);
		}

		ActivateRange(buttonSuccessRange, buttonOffRange);
	}

    void OnSwipe()
    {
		if (onSwipeEvent != null)
		{
			onSwipeEvent(this);
		}
    }
	
	
	/// <summary>
	/// Projects the bounds' min and max corners, then swaps and flips their y values so pos0 is the
	/// top-left corner; for a 1000-pixel screen with projected y of 100 and 300, the rect gets y
	/// 700 and height 200.
	/// </summary>
	void UpdateScreenBounds()
	{
		if (pressExtentsObject && HUDCamera)
		{
			Renderer	render = pressExtentsObject.GetComponent<Renderer>();
			Vector3	p0 = new Vector3(render.bounds.min.x, render.bounds.min.y, render.bounds.min.z);
			Vector3	p1 = new Vector3(render.bounds.max.x, render.bounds.max.y, render.bounds.max.z);
			
			Vector3	pos0 = HUDCamera.WorldToScreenPoint(p0);
			Vector3	pos1 = HUDCamera.WorldToScreenPoint(p1);
			
			float	y = Screen.height - pos0.y;
			pos0.y = Screen.height - pos1.y;
			pos1.y = y;
			
			pressRect.Set(pos0.x, pos0.y, (pos1.x-pos0.x), (pos1.y-pos0.y));
		}
	}

	/// <summary>
	/// Caches the up and down looks once: the down sprite is the atlas sprite name plus "_Down",
	/// and each down colour is the up colour with 0.2 added to red, green and blue and alpha kept.
	/// </summary>
	void InitBorders()
	{
		if (updateBorders)
		{
			hudBorder		= GetComponent<HUD_BorderDrawer>();
			if(hudBorder)
			{
				hudBorderUp = hudBorder.AtlasSprite;
				hudBorderDown = hudBorder.AtlasSprite + "_Down";
			}

			if (BorderPressed0 != null)
			{
				BorderPressed0_Col_Up = BorderPressed0.Colour;
				BorderPressed0_Col_Down = new Color(BorderPressed0_Col_Up.r + 0.2f, BorderPressed0_Col_Up.g + 0.2f, BorderPressed0_Col_Up.b + 0.2f, BorderPressed0_Col_Up.a);
			}
			
			if (BorderPressed1 != null)
			{
				BorderPressed1_Col_Up = BorderPressed1.Colour;
				BorderPressed1_Col_Down = new Color(BorderPressed1_Col_Up.r + 0.2f, BorderPressed1_Col_Up.g + 0.2f, BorderPressed1_Col_Up.b + 0.2f, BorderPressed1_Col_Up.a);
			}
		}
	}
	
	/// <summary>
	/// Pressed selects the cached down sprite and colours, otherwise the up ones.
	/// </summary>
	void UpdateBorders(bool pressed)
	{
		if(hudBorder)
		{
			hudBorder.AtlasSprite = (pressed) ? hudBorderDown : hudBorderUp;

		}

		if (BorderPressed0 != null)
		{
			BorderPressed0.Colour = (pressed) ? BorderPressed0_Col_Down : BorderPressed0_Col_Up;
		}
		
		if (BorderPressed1 != null)
		{
			BorderPressed1.Colour = (pressed) ? BorderPressed1_Col_Down : BorderPressed1_Col_Up;
		}
	}
}
