/*
 * Scrolls a single child element inside this control. Layout measures and arranges the child
 * against horizontal and vertical scroll bars whose visibility can be fixed, automatic on
 * overflow, hidden or disabled, and it offsets the child by ScrollPosition. Each Update runs
 * ScrollUpdate_Update, which refreshes the scroll bounds from the arranged viewport and extent,
 * turns a captured pointer drag into a target position, eases the current position toward that
 * target and writes the result to ScrollPosition. A change to ScrollPosition raises a property
 * change whose static subscriber invalidates arrange and render, so layout and the bar mesh follow
 * the scroll state. When the child is a paginating UIStackPanel, the mesh instead shows a row of
 * page dots, and release, drag and snap logic can step between pages or hand the drag to a scroll
 * viewer behind this one.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

/// <summary>
/// Inherits child, root, Invalidate and _clipBorder from UIControl; MeasureOverride and
/// ArrangeOverride fill the computed bar visibility, viewport and extent that the per-frame scroll
/// code and BuildMesh read later.
/// </summary>
public sealed class UIScrollViewer : UIControl
{
	/// <summary>
	/// Visible always reserves bar space, and Auto reserves it only when the measured child
	/// overflows. Hidden never shows a bar but still lets that axis scroll. Disabled keeps the
	/// parent's layout limit on that axis and blocks drag movement and ScrollPosition updates on
	/// it.
	/// </summary>
	public enum ScrollBarVisibilityType
	{
		Disabled = 0,
		Auto=1,
		Hidden = 2,
		Visible=3
	}
	
	/// <summary>
	/// Top moves the child down by the horizontal bar's height and clips that strip at the top;
	/// Bottom clips the strip at the bottom instead.
	/// </summary>
	public enum ScrollBarLocationType
	{
		Bottom = 0,
		Top=1
	}
	
	/// <summary>
	/// Slot indices into BuildMesh's per-piece outputs; pieces are concatenated in this numeric
	/// order, and NumScrollBarTypes (4) sizes the array.
	/// </summary>
	private enum ScrollBarTypes
	{
		VertBkg=0,
		VertSld=1,
		HorzBkg=2,
		HorzSld=3,
		NumScrollBarTypes
	}	
		
	/// <summary>
	/// Chooses the anchor that both FindNearestChildElement and the snap target use: top, middle or
	/// bottom of the viewport for the vertical values, and left, centre or right for the horizontal
	/// ones. Only the horizontal values enable swipe paging in OnRelease.
	/// </summary>
	public enum SnapLocationType
	{
		VerticalTop  = 0,
		VerticalCenter = 1,
		VerticalBottom = 2,
		HorizontalLeft = 3,
		HorizontalCenter = 4,
		HorizontalRight = 5
	}

	/// <summary>
	/// Serialized values are written directly rather than through the setters, which is why Awake
	/// recomputes bar sizes once.
	/// </summary>
	[SerializeField]
	protected ScrollBarVisibilityType verticalScrollBarVisibility        = ScrollBarVisibilityType.Visible;

	[SerializeField]
	protected ScrollBarVisibilityType horizontalScrollBarVisibility      = ScrollBarVisibilityType.Auto;

	[SerializeField]
	protected ScrollBarLocationType horizontalScrollBarLocation			 = ScrollBarLocationType.Top;
	
	/// <summary>
	/// Sprite names looked up in atlas; when a lookup returns null, that piece is not drawn and
	/// adds no bar thickness.
	/// </summary>
	[SerializeField]
	protected string verticalBackground        = string.Empty;

		
	[SerializeField]
	protected string verticalSlider            = string.Empty;
	
	
	[SerializeField]
	protected string horizontalBackground         = string.Empty;
		
	
	[SerializeField]
	protected string horizontalSlider             = string.Empty;
	
	
	[SerializeField]
	protected string pageIndicator                = string.Empty;
	
	[SerializeField]
	protected UIAtlas atlas                       = null;
	
	/// <summary>
	/// Pixel insets for the bar pieces. A background adjust shortens its track by twice the value
	/// and shifts its start. The slider values combine with the background values to set the
	/// slider's travel length and starting offset.
	/// </summary>
	[SerializeField]
	protected float verticalBackgroundAdjust;
	
	[SerializeField]
	protected float verticalSliderAdjust;
	
	[SerializeField]
	protected float horizontalBackgroundAdjust;
	
	[SerializeField]
	protected float horizontalSliderAdjust;
	
	/// <summary>
	/// Offsets the row of page dots from the top edge; BuildMesh passes it through
	/// UIUtility.AdjustForDefinition.
	/// </summary>
	[SerializeField]
	protected float pageIndicatorAdjust;
	
	/// <summary>
	/// When true, OnEnable zeroes both the eased and target positions unless the root reports
	/// FastResume.
	/// </summary>
	[SerializeField]
	protected bool resetScrollOnEnable            = true;
	
	/// <summary>
	/// Turns on FindNearestChildElement each frame; retargeting to the nearest child happens only
	/// while no drag is captured.
	/// </summary>
	[SerializeField]
	protected bool snapToNearestChild             = false;
	
	[SerializeField]
	protected bool detectSwipeSnap				  = false; // defaults false so existing .bytes will still work as before
	
	/// <summary>
	/// Exposed through DragPushDistance and DragPushSpeed, whose change notifications have no
	/// subscriber in the static constructor.
	/// </summary>
	[SerializeField]
	protected float dragPushDistance              = 50.0f;
	
	[SerializeField]
	protected float dragPushSpeed 				  = 500.0f;
	
	[SerializeField]
	protected SnapLocationType snapLocation       = SnapLocationType.VerticalTop;
	
	/// <summary>
	/// Results of MeasureOverride: the configured visibility folded to Visible or Collapsed, then
	/// raised to Visible for an Auto axis whose child overflows. ArrangeOverride, BuildMesh and
	/// InvalidateScrollPosition read these values.
	/// </summary>
	private UIElement.VisibilityType computedHorizontalScrollBarVisibility;
	private UIElement.VisibilityType computedVerticalScrollBarVisibility;	
	private UIBorderDrawer borderDrawer               = null;
	private Mesh mesh                                 = null;
    private MeshFilter meshFilter                     = null;
    private MeshRenderer meshRenderer                 = null;
    /// <summary>
    /// Set in ArrangeOverride: the viewport is the arranged size minus visible bars, and the extent
    /// is the child's desired size, or ExtentSizeOverride when that is flagged valid.
    /// </summary>
    private Size viewportSize                         = new Size();
    private Size extentSize                           = new Size();
	/// <summary>
	/// Positive x shifts the child left in ArrangeOverride. The clamps keep y at or below zero,
	/// apart from drag overshoot, so minus y is the vertical distance scrolled.
	/// </summary>
	private Vector2 scrollPosition                    = Vector2.zero;
	/// <summary>
	/// Press snapshot taken in OnClick: OnRelease measures swipe distance and duration from it, and
	/// OnDrag measures drag direction from the press point.
	/// </summary>
	private Vector2 previousInputPos				  = Vector2.zero;
	private Vector2 startingInputPos                  = Vector2.zero;
	private System.DateTime startInputTime            = System.DateTime.Now;
	private Vector2 startingScrollPos                 = Vector2.zero;
	
	/// <summary>
	/// Bar thicknesses from RecalculateScrollBarSizes. The ScrollBarWidth and ScrollBarHeight
	/// values are the larger of the background and slider sprite sizes, and they are what layout
	/// reserves and clips.
	/// </summary>
	private float verticalBackgroundWidth             = 0.0f;
	private float verticalSliderWidth                 = 0.0f;
	private float verticalScrollBarWidth              = 0.0f;
	private float horizontalBackgroundHeight          = 0.0f;
	private float horizontalSliderHeight              = 0.0f;
	private float horizontalScrollBarHeight           = 0.0f;
	/// <summary>
	/// Armed by each click and cleared by OnDrag after the first movement beyond 10 units, so the
	/// pass-through decision is made once per press.
	/// </summary>
	private bool checkPassThrough					  = false;
	private Vector3[] meshVertices                    = new Vector3[4];
	/// <summary>
	/// Two triangles over one quad whose vertices 0 and 1 form one edge and 2 and 3 the opposite
	/// edge; each page dot adds i * 4 to these indices.
	/// </summary>
	private static int[] meshTriangles                = new int[] { 0, 1, 2, 3, 2, 1 };
	/// <summary>
	/// Scroll bounds from UpdateViewExtents: x runs from 0 to the extent width, and y from minus
	/// the extent height (at most minus viewHeight) up to 0.
	/// </summary>
	private Vector2 panelMin                          = Vector2.zero;
	private Vector2 panelMax                          = Vector2.zero;
	/// <summary>
	/// targetPos is where scrolling is heading and is clamped to the bounds; currentPos eases
	/// toward it in UpdateViewPosition and is the value copied into ScrollPosition.
	/// </summary>
	private Vector3 currentPos                        = Vector3.zero;
	private Vector3 targetPos                         = Vector3.zero;
	private Material material                         = null;
	/// <summary>
	/// Scaled pointer positions at capture start and on the previous frame. The total drag since
	/// the start, mouseCaptureDragDelta, sets how far UpdateViewPosition lets the target overshoot
	/// the bounds, and it is zeroed when capture ends.
	/// </summary>
	private Vector3 mouseCaptureStartPos              = Vector3.zero;
	private Vector3 mouseCapturePrevPos               = Vector3.zero;
	private Vector3 mouseCaptureDragDelta             = Vector3.zero;
	/// <summary>
	/// When false, ScrollUpdate_Update passes -2048 instead of 0 to Helper.ShrinkRect on that axis
	/// before testing whether the pointer may start a capture.
	/// </summary>
	private bool constrainMouseCaptureX               = true;
	private bool constrainMouseCaptureY               = true;
	
	
	/// <summary>
	/// Fraction of the remaining distance covered per 60 Hz frame in UpdateViewPosition.
	/// </summary>
	private float damping                             = 0.1f;
	/// <summary>
	/// Last result of FindNearestChildElement, read by nearestChildDistance.
	/// </summary>
	public UIElement nearestChildElement              = null;
	public int nearestChildIndex                      = 0;
	
	
	/// <summary>
	/// Set by a click and by capture, and cleared by release and by capture end. While it is set
	/// without a capture, each scroll step checks whether the pointer is inside the control to
	/// begin capturing.
	/// </summary>
	private bool hasFocus                             = false;
	/// <summary>
	/// Copies of ViewportSize refreshed by UpdateViewExtents and used by the clamps, the drag
	/// acceleration and the centring.
	/// </summary>
	private float viewWidth                           = 0.0f;
	private float viewHeight                          = 0.0f;
	private bool mouseCaptured                        = false;
	/// <summary>
	/// Selects which y clamp runs last in SetTargetPosition and UpdateViewPosition; when the lower
	/// and upper limits cross, the one applied last wins.
	/// </summary>
	public bool contentIsTopAligned                   = false;

	/// <summary>
	/// Registers, once for the type, how each named property change invalidates a viewer; the names
	/// must match the strings the setters pass to NotifyPropertyChanged. Visibility changes
	/// remeasure and re-render, and atlas or bar sprite changes recompute bar thickness. Page-dot
	/// changes only rebuild the mesh, and ScrollPosition changes go through
	/// InvalidateScrollPosition.
	/// </summary>
	static UIScrollViewer()
	{
		new PropertyChangedSubscriber<UIScrollViewer>("HorizontalScrollBarVisibility").Do((x) => { x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.RenderRecursive); });
		new PropertyChangedSubscriber<UIScrollViewer>("HorizontalScrollBarLocation").Do((x) => { x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange | InvalidateFlags.RenderRecursive); });
		new PropertyChangedSubscriber<UIScrollViewer>("VerticalScrollBarVisibility").Do((x) => {x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.RenderRecursive);});
		new PropertyChangedSubscriber<UIScrollViewer>("Atlas").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("VerticalBackground").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("VerticalBackgroundAdjust").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("VerticalSlider").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("VerticalSliderAdjust").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("HorizontalBackground").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("HorizontalBackgroundAdjust").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("HorizontalSlider").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("HorizontalSliderAdjust").Do((x) => { x.RecalculateScrollBarSizes(); });
		new PropertyChangedSubscriber<UIScrollViewer>("PageIndicator").Do((x) => { x.Invalidate(InvalidateFlags.Mesh); });
		new PropertyChangedSubscriber<UIScrollViewer>("PageIndicatorAdjust").Do((x) => { x.Invalidate(InvalidateFlags.Mesh); });
		new PropertyChangedSubscriber<UIScrollViewer>("ScrollPosition").Do((x) => { x.InvalidateScrollPosition(); });
		new PropertyChangedSubscriber<UIScrollViewer>("SnapLocation").Do((x) => {x.Invalidate(InvalidateFlags.Arrange);});
	}
	
	
	public Size ViewportSize
	{
		get
		{
			return viewportSize;
		}
	}
	
	public Size ExtentSize
	{
		get
		{
			return extentSize;
		}
	}
	
	/// <summary>
	/// Only takes effect while ExtentSizeOverrideValid is true. It then replaces the extent in
	/// ArrangeOverride and UpdateViewExtents and switches BuildMesh to its adjusted slider math.
	/// </summary>
	public Size ExtentSizeOverride
	{
		get;
		set;
	}

	public bool ExtentSizeOverrideValid
	{
		get;
		set;
	}
	
	public bool ResetScrollOnEnable
	{
		get
		{
			return resetScrollOnEnable;
		}
		
		set
		{
			resetScrollOnEnable = value;
		}
	}
	
	public bool SnapToNearestChild
	{
		get
		{
			return snapToNearestChild;
		}
		
		set
		{
			snapToNearestChild = value;
		}
	}
	
	public bool DetectSwipeSnap
	{
		get
		{
			return detectSwipeSnap;
		}
		
		set
		{
			detectSwipeSnap = value;
		}
	}
	
	public bool HasFocus
	{
		get
		{
			return hasFocus;
		}
	}
	
	/// <summary>
	/// Like the other notifying setters, it notifies only when the value differs, so assigning the
	/// same value causes no invalidation.
	/// </summary>
	public SnapLocationType SnapLocation
	{
		get
		{
			return snapLocation;
		}
		
		set
		{
			if( snapLocation != value )
			{
				snapLocation = value;
				NotifyPropertyChanged("SnapLocation");
			}
		}
	}

	
	public ScrollBarVisibilityType HorizontalScrollBarVisibility
	{
		get
		{
			return horizontalScrollBarVisibility;
		}
		
		set
		{
			if( horizontalScrollBarVisibility != value )
			{
				horizontalScrollBarVisibility = value;

				NotifyPropertyChanged("HorizontalScrollBarVisibility");
			}
		}
	}

	public ScrollBarLocationType HorizontalScrollBarLocation
	{
		get
		{
			return horizontalScrollBarLocation;
		}
		
		set
		{
			if( horizontalScrollBarLocation != value )
			{
				horizontalScrollBarLocation = value;

				NotifyPropertyChanged("HorizontalScrollBarLocation");
			}
		}
	}
	
	public ScrollBarVisibilityType VerticalScrollBarVisibility
	{
		get
		{
			return verticalScrollBarVisibility;
		}
		
		set
		{
			if( verticalScrollBarVisibility != value )
			{
				verticalScrollBarVisibility = value;
				NotifyPropertyChanged("VerticalScrollBarVisibility");
			}
		}
	}	


	public UIAtlas Atlas
	{
		get
		{
			return atlas;
		}
		
		set
		{
			if( atlas != value )
			{
				atlas = value;
				NotifyPropertyChanged("Atlas");
			}
		}
	}
	
	public string VerticalBackground
	{
		get
		{
			return verticalBackground;
		}
		
		set
		{
			if( verticalBackground != value )
			{
				verticalBackground = value;
				NotifyPropertyChanged("VerticalBackground");
			}
		}
	}

	public float VerticalBackgroundAdjust
	{
		get
		{
			return verticalBackgroundAdjust;
		}
		
		set
		{
			if( verticalBackgroundAdjust != value )
			{
				verticalBackgroundAdjust = value;
				NotifyPropertyChanged("VerticalBackgroundAdjust");
			}
		}
	}	
	
	public string VerticalSlider
	{
		get
		{
			return verticalSlider;
		}
		
		set
		{
			if( verticalSlider != value )
			{
				verticalSlider = value;
				NotifyPropertyChanged("VerticalSlider");
			}
		}
	}

	public float VerticalSliderAdjust
	{
		get
		{
			return verticalSliderAdjust;
		}
		
		set
		{
			if( verticalSliderAdjust != value )
			{
				verticalSliderAdjust = value;
				NotifyPropertyChanged("VerticalSliderAdjust");
			}
		}
	}	
	
	public string HorizontalBackground
	{
		get
		{
			return horizontalBackground;
		}
		
		set
		{
			if( horizontalBackground != value )
			{
				horizontalBackground = value;
				NotifyPropertyChanged("HorizontalBackground");
			}
		}
	}


	public float HorizontalBackgroundAdjust
	{
		get
		{
			return horizontalBackgroundAdjust;
		}
		
		set
		{
			if( horizontalBackgroundAdjust != value )
			{
				horizontalBackgroundAdjust = value;
				NotifyPropertyChanged("HorizontalBackgroundAdjust");
			}
		}
	}
	
	public string HorizontalSlider
	{
		get
		{
			return horizontalSlider;
		}
		
		set
		{
			if( horizontalSlider != value )
			{
				horizontalSlider = value;
				NotifyPropertyChanged("HorizontalSlider");
			}
		}
	}	
	
	
	public float HorizontalSliderAdjust
	{
		get
		{
			return horizontalSliderAdjust;
		}
		
		set
		{
			if( horizontalSliderAdjust != value )
			{
				horizontalSliderAdjust = value;
				NotifyPropertyChanged("HorizontalSliderAdjust");
			}
		}
	}	

	public string PageIndicator
	{
		get
		{
			return pageIndicator;
		}
		
		set
		{
			if( pageIndicator != value )
			{
				pageIndicator = value;
				NotifyPropertyChanged("PageIndicator");
			}
		}
	}

	public float PageIndicatorAdjust
	{
		get
		{
			return pageIndicatorAdjust;
		}
		
		set
		{
			if( pageIndicatorAdjust != value )
			{
				pageIndicatorAdjust = value;
				NotifyPropertyChanged("PageIndicatorAdjust");
			}
		}
	}
	
	public float DragPushDistance
	{
		get
		{
			return dragPushDistance;
		}
		
		set
		{
			if (dragPushDistance != value)
			{
				dragPushDistance = value;
				NotifyPropertyChanged( "DragPushDistance");
			}
		}
	}
	
	public float DragPushSpeed
	{
		get
		{
			return dragPushSpeed;
		}
		
		set
		{
			if (dragPushSpeed != value)
			{
				dragPushSpeed = value;
				NotifyPropertyChanged( "DragPushSpeed");
			}
		}
	}

	
	
	/// <summary>
	/// UpdateViewPosition writes this every frame, but only an actual change notifies, which the
	/// static subscriber turns into InvalidateScrollPosition.
	/// </summary>
	public Vector2 ScrollPosition
	{
		get
		{
			return scrollPosition;
		}
		
		set
		{
			if( scrollPosition != value )
			{
				scrollPosition = value;
				NotifyPropertyChanged("ScrollPosition");
			}
		}
	}
	
	/// <summary>
	/// Zeroes every thickness first, so that without an atlas, or for a sprite whose lookup returns
	/// null, that bar reserves no space. Example: an 8 px wide background and a 12 px wide slider
	/// give verticalScrollBarWidth 12.
	/// </summary>
	protected void RecalculateScrollBarSizes()
	{
		verticalBackgroundWidth = 0.0f;
		verticalSliderWidth = 0.0f;
		verticalScrollBarWidth = 0.0f;
		horizontalBackgroundHeight = 0.0f;
		horizontalSliderHeight = 0.0f;
		horizontalScrollBarHeight = 0.0f;
		
		if( atlas )
		{
			UIAtlas.SpriteUVs uvs;
			uvs = atlas.GetNamedSpriteUVs( verticalBackground);
			
			if( uvs != null)
			{
				verticalBackgroundWidth = atlas.GetSizeInPixels( uvs).width;
			}

			uvs = atlas.GetNamedSpriteUVs( verticalSlider);
	
			if( uvs != null)
			{
				verticalSliderWidth = atlas.GetSizeInPixels( uvs).width;
			}

			uvs = atlas.GetNamedSpriteUVs( horizontalBackground);
			
			if( uvs != null)
			{
				horizontalBackgroundHeight = atlas.GetSizeInPixels( uvs).height;
			}
			
			uvs = atlas.GetNamedSpriteUVs( horizontalSlider);
			
			if( uvs != null)
			{
				horizontalSliderHeight = atlas.GetSizeInPixels( uvs).height;
			}
			
			verticalScrollBarWidth = Mathf.Max( verticalBackgroundWidth, verticalSliderWidth);
			horizontalScrollBarHeight = Mathf.Max( horizontalBackgroundHeight, horizontalSliderHeight);
		}
		Invalidate(InvalidateFlags.Render);
	}
	
	
	/// <summary>
	/// Re-renders this control only when something it draws depends on scroll, meaning an atlas
	/// together with a visible bar or a non-empty page indicator name. It always re-arranges so the
	/// child picks up the new offset, and it asks the child to re-render its subtree.
	/// </summary>
	protected void InvalidateScrollPosition()
	{
		if( atlas )
		{
			if( computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible || computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible
			|| pageIndicator != string.Empty)
			{
				Invalidate(InvalidateFlags.Render | InvalidateFlags.RenderRecursive);
			}
		}
		Invalidate(InvalidateFlags.Arrange);

		if( child )
		{
			child.Invalidate(InvalidateFlags.RenderRecursive);
		}
	}
	

	protected override void Awake() 
	{
		base.Awake();

		RecalculateScrollBarSizes();
	}
	
	/// <summary>
	/// Offsets survive re-enabling when the root is fast-resuming or reset is off. Focus and
	/// capture are always cleared, so a press cut off by disabling does not keep dragging.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
	
		if( !root || !root.FastResume)
		{
			if( resetScrollOnEnable)
			{
				currentPos = Vector3.zero;
				targetPos = Vector3.zero;
			}
		}
		
		hasFocus = false;
		mouseCaptured = false;		
	}

	
	/// <summary>
	/// Destroys the Mesh that BuildMesh created at runtime and lets the border drawer release what
	/// it holds before the base teardown.
	/// </summary>
	protected override void OnDestroy()
	{
		if( mesh)
		{
			UnityEngine.GameObject.Destroy( mesh);
		}
		
		if( borderDrawer != null)
		{
			borderDrawer.OnDestroy();
		}
	
		base.OnDestroy();
	}

	protected override void Update()
	{
		base.Update();
		ScrollUpdate_Update();
	}
	
	
	/// <summary>
	/// Sets focus and runs a scroll step at once, so that if the pointer is inside the control,
	/// mouse capture begins on this same frame. It then arms the one-time pass-through check and
	/// records the press position, time and scroll position for OnRelease and OnDrag.
	/// </summary>
	protected override void OnClick(Vector2 clickPosition)
	{
		base.OnClick(clickPosition);
		
		hasFocus = true;
		
		

		ScrollUpdate_Update();
		checkPassThrough = true;

		startingInputPos = clickPosition;
		startInputTime = System.DateTime.Now;
		startingScrollPos = scrollPosition;
		previousInputPos = clickPosition;
	}

	/// <summary>
	/// Swipe paging needs snapping and swipe detection both on, a paginating UIStackPanel as the
	/// direct child, and a horizontal snap location; otherwise the release only drops focus.
	/// </summary>
	protected override void OnRelease(Vector2 releasePosition)
	{
		base.OnRelease(releasePosition);
		
		if (SnapToNearestChild && detectSwipeSnap)
		{
			UIStackPanel stackpanel = child as UIStackPanel;
			if (stackpanel && stackpanel.Paginate)
			{
				// control measures
				const float swipeMaxSeconds	= 0.5f;			// must release in 1/2 second
				const float swipeMinPixels	= 25.0f;		// must drag at least 1/4 inch (96*4);
				
				if( System.DateTime.Now - startInputTime < System.TimeSpan.FromSeconds(swipeMaxSeconds) )
				{
					switch (snapLocation)
					{

					case SnapLocationType.HorizontalLeft:
					case SnapLocationType.HorizontalCenter:
					case SnapLocationType.HorizontalRight:
						float deltaX = releasePosition.x - startingInputPos.x;
						// The minimum distance scales with UIManager.DefinitionScalar, so at
						// scalar 2 a swipe must cover 50 units.
						if( Mathf.Abs(deltaX) >= swipeMinPixels* UIManager.DefinitionScalar )
						{
							float pageWidth = FinalRect.width;
							// Example: pageWidth 320 and a press at scroll x 650 give prevScreen
							// round(2.03) = 2. Releasing 40 units to the left gives deltaX -40, so
							// newScreen is 3 and the target becomes x 960, which SetTargetPosition
							// then clamps to the extent.
							int prevScreen = Mathf.RoundToInt(startingScrollPos.x / pageWidth);
							int newScreen = (deltaX < 0.0f)?(prevScreen + 1):(prevScreen - 1);
							SetTargetPosition( new Vector3( newScreen * pageWidth, scrollPosition.y, 0.0f ) );
					    }
						break;
					// not using swipe motion for vertical
					case SnapLocationType.VerticalTop:
					case SnapLocationType.VerticalCenter:
					case SnapLocationType.VerticalBottom:
						break;
					}
					
					
				}
			}
		}

		
		// Only focus is dropped here; an active capture ends in UpdateMouseCapture when it sees
		// the button come up.
		hasFocus = false;
	}

	/// <summary>
	/// Decides once per press, after the pointer is more than 10 units from the press point,
	/// whether the gesture belongs to a scroll viewer behind this one.
	/// </summary>
	protected override void OnDrag(Vector2 dragPosition)
	{
		base.OnDrag(dragPosition);

		if (checkPassThrough)
		{
			Vector2 delta = dragPosition - startingInputPos;
			if (delta.magnitude > 10.0f)
			{
				// atan2(dx, -dy) gives about 90 or -90 degrees for a sideways move, so the flag
				// named vertical is true when horizontal motion dominates. Example: delta (20, 3)
				// gives about 98.5 degrees and sets it, while delta (3, 20) gives about 171.5
				// degrees and falls to the else branch. Pass-through therefore happens for
				// sideways drags with horizontal scrolling disabled, or for up-and-down drags with
				// vertical scrolling disabled.
				float theta = Mathf.Atan2(delta.x, -delta.y) * Mathf.Rad2Deg;
				bool vertical = (theta > 45.0f && theta < 135.0f) || (theta > -135.0f && theta < -45.0f);
				
				bool passThrough = false;
				if (vertical)
				{
					if (horizontalScrollBarVisibility == ScrollBarVisibilityType.Disabled)
						passThrough = true;
				}
				else
				{
					if (verticalScrollBarVisibility == ScrollBarVisibilityType.Disabled)
						passThrough = true;
				}
				
				checkPassThrough = false;
				
				if (passThrough)
				{
					// check if parent is a scrollviewer
					bool passed = false;
					// Raycasts at the live pointer through the root's layers and sorts the hits
					// nearest first. Hits in front of this viewer are ignored, and the first
					// UIScrollViewer found behind it ends this viewer's capture, receives the drag
					// position as a click and takes over input.
					if (root && root.CameraUI)
					{
						Ray ray = root.CameraUI.ScreenPointToRay(Input.mousePosition);
						RaycastHit[] hits = Physics.RaycastAll(ray, 1000.0f, root.CalculateRootLayers());
						System.Array.Sort(hits, delegate(RaycastHit x, RaycastHit y) { return x.distance.CompareTo(y.distance); }); 

						foreach (RaycastHit hit in hits)
						{
							if (hit.collider && hit.collider.gameObject)
							{
								UIElement element = hit.collider.gameObject.GetComponent<UIElement>();
								if (passed == true)
								{
									UIScrollViewer sv = element as UIScrollViewer;
									if (sv)
									{
										// end capture
										EndMouseCapture(Vector2.zero);
										// pass through
										sv.OnClick(dragPosition);
										root.SwitchInputControl(sv);
										break;
									}
								}
								if (element == this)
								{
									passed = true;
								}
							}
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// With no child it returns an empty size before the computed visibilities are written, so
	/// those keep their previous values.
	/// </summary>
	protected override Size MeasureOverride(Size constraint)
	{
		ScrollBarVisibilityType svVisType = verticalScrollBarVisibility;
		ScrollBarVisibilityType shVisType = horizontalScrollBarVisibility;
		
		if (child == null)
			return default(Size);

		Size measureSize = new Size();
		
		bool bVerticalAuto = (svVisType == ScrollBarVisibilityType.Auto);
		bool bHorizontalAuto = (shVisType == ScrollBarVisibilityType.Auto);
		bool bVerticalDisabled = (svVisType == ScrollBarVisibilityType.Disabled);
		bool bHorizontalDisabled = (shVisType == ScrollBarVisibilityType.Disabled);
		
		UIElement.VisibilityType svState = svVisType == ScrollBarVisibilityType.Visible ? UIElement.VisibilityType.Visible : 
											UIElement.VisibilityType.Collapsed;
		UIElement.VisibilityType shState = shVisType == ScrollBarVisibilityType.Visible ? UIElement.VisibilityType.Visible : 
											UIElement.VisibilityType.Collapsed;
		
		computedHorizontalScrollBarVisibility = shState;
		computedVerticalScrollBarVisibility   = svState;

		// Infinity on a scrollable axis lets the child report its full content size; a disabled
		// axis keeps the parent's limit, so the child is measured to fit it.
		Size measureConstraint = constraint;
		
		// set constraints for scroll bar visibilities
		if (!bHorizontalDisabled)
			measureConstraint.width = float.PositiveInfinity;
		if (!bVerticalDisabled)
			measureConstraint.height = float.PositiveInfinity;
		
		// scrollbar present in axis that is auto so reduce constraints by width
		if (!bHorizontalAuto && !bVerticalAuto)
		{
			// With no Auto axis, visible bars are known before measuring, so their space is
			// removed first; subtracting from an infinite axis leaves it infinite.
			if (computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible)
				measureConstraint.height -= horizontalScrollBarHeight;
			if (computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible)
				measureConstraint.width -= verticalScrollBarWidth;
		}
		
		// measure child with correct constraints
		child.Measure(measureConstraint);
		
		// pop visible scrollbars if we're in auto-mode and there's overflow
		if (bHorizontalAuto || bVerticalAuto)
		{
			// Overflow compares against the tighter of the incoming constraint and _sMM's maxWidth
			// or maxHeight. Example: constraint height 600, maxHeight 500 and a child 700 high
			// make the vertical bar visible.
			_sMM.Calculate(this);
			bool bHorizontalOverflow = bHorizontalAuto && child.DesiredSize.width > Mathf.Min(constraint.width, _sMM.maxWidth);
			bool bVerticalOverflow = bVerticalAuto && child.DesiredSize.height > Mathf.Min(constraint.height, _sMM.maxHeight);

			if (bHorizontalOverflow)
				computedHorizontalScrollBarVisibility = UIElement.VisibilityType.Visible;
			if (bVerticalOverflow)
				computedVerticalScrollBarVisibility = UIElement.VisibilityType.Visible;
			
			// if we found overflow, reduce constraints by size of scrollbars
			if (computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible)
				measureConstraint.height -= horizontalScrollBarHeight;
			if (computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible)
				measureConstraint.width -= verticalScrollBarWidth;
			
			// relayout if scrollbars needed
			if (bHorizontalOverflow || bVerticalOverflow)
			{
				// Remeasures only when a bar was just shown, and clears the child's measure first
				// so it does not reuse the earlier result.
				child.InvalidateMeasure();
				child.Measure(measureConstraint);
			}
		
			// special case: measuring a bit different
			if (bHorizontalAuto && bVerticalAuto && bHorizontalOverflow != bVerticalOverflow)
			{
				// When both axes are Auto and only one bar appeared, the remeasure may make the
				// child overflow on the other axis, so that axis is tested once more. At most one
				// extra bar is added, and horizontal is checked first.
				bool bAnotherHorizontalOverflow = !bHorizontalOverflow && child.DesiredSize.width > Mathf.Min(constraint.width, _sMM.maxWidth);
				bool bAnotherVerticalOverflow = !bVerticalOverflow && child.DesiredSize.height > Mathf.Min(constraint.height, _sMM.maxHeight);
				if (bAnotherHorizontalOverflow)
					computedHorizontalScrollBarVisibility = UIElement.VisibilityType.Visible;
				else if (bAnotherVerticalOverflow)
					computedVerticalScrollBarVisibility = UIElement.VisibilityType.Visible;
				if (bAnotherHorizontalOverflow || bAnotherVerticalOverflow)
				{
					child.InvalidateMeasure();
					child.Measure(measureConstraint);
				}
			}
		}
		
		// measure self
		float vertSbHeight = (computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible) ? horizontalScrollBarHeight : 0.0f;
		// Example: a 500x900 child with only the 12 px vertical bar visible and a 400x600
		// constraint gives min(512, 400) = 400 by min(900, 600) = 600.
		float horSbWidth   = (computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible) ? verticalScrollBarWidth : 0.0f;
		measureSize.width    = Mathf.Min(child.DesiredSize.width  + horSbWidth, constraint.width);
		measureSize.height   = Mathf.Min(child.DesiredSize.height + vertSbHeight, constraint.height);

		return measureSize;
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		// get the scroll area bounds
		if (child != null)
		{
			// The child rect is at least the arranged size, so short content still fills the
			// viewport.
			Rect childArrangeRect = new Rect(0, 0, child.DesiredSize.width, child.DesiredSize.height);
			Size actualArrangeSize = arrangeSize;
			
			// Example: scroll (100, -50) places the child at x -100, y -50 before the bar
			// adjustments.
			childArrangeRect.x -= scrollPosition.x;
			childArrangeRect.y += scrollPosition.y;
			childArrangeRect.width = Mathf.Max(childArrangeRect.width, arrangeSize.width);
			childArrangeRect.height = Mathf.Max(childArrangeRect.height, arrangeSize.height);
			
			if (computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible)
			{
				if (horizontalScrollBarLocation == ScrollBarLocationType.Top)
					childArrangeRect.y += horizontalScrollBarHeight;
				childArrangeRect.height -= horizontalScrollBarHeight;
				actualArrangeSize.height -= horizontalScrollBarHeight;
			}
			if (computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible)
			{
				childArrangeRect.width -= verticalScrollBarWidth;
				actualArrangeSize.width -= verticalScrollBarWidth;
			}

			child.Arrange( childArrangeRect);
			viewportSize = actualArrangeSize;
			extentSize = child.DesiredSize;
			
			// The clip border keeps the child from drawing under visible bars. The int casts
			// truncate, so a 12.7 px bar clips 12 px, and the border is left unchanged when there
			// is no child.
			if (computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible)
			{
				if (horizontalScrollBarLocation == ScrollBarLocationType.Top)
				{
					_clipBorder.top = (int)horizontalScrollBarHeight;
					_clipBorder.bottom = 0;
				}
				else
				{
					_clipBorder.top = 0;
					_clipBorder.bottom = (int)horizontalScrollBarHeight;
				}
			}
			else
			{
				_clipBorder.top = 0;
				_clipBorder.bottom = 0;
			}
			if( computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible)
			{
				_clipBorder.right = (int)verticalScrollBarWidth;
			}
			else
			{
				_clipBorder.right = 0;
			}
		}

		if (ExtentSizeOverrideValid)
			extentSize = ExtentSizeOverride;

		return arrangeSize;
	}

	/// <summary>
	/// Draws the page dots when the child is a paginating UIStackPanel and the nine-slice scroll
	/// bars otherwise. Both paths lazily create one dynamic Mesh and find or add the MeshFilter and
	/// MeshRenderer on this GameObject, then reuse them.
	/// </summary>
	protected override void BuildMesh( UIClipper.ClipStatus clipStatus)
	{
		if( child == null)
			return;

		// don't draw scroll bar if we are paginating
		UIStackPanel sp = (child as UIStackPanel);
		if ( sp && sp.Paginate )
		{
			if( mesh == null)
			{
				mesh = new Mesh();
				mesh.MarkDynamic();
			}
			
			if( meshFilter == null)
			{
				meshFilter = gameObject.GetComponent<MeshFilter>();
				
				if (!meshFilter)
				{
					meshFilter = gameObject.AddComponent<MeshFilter>();
				}
			}
            
			if( meshRenderer == null)
			{
				meshRenderer = gameObject.GetComponent<MeshRenderer>();
				
				if (!meshRenderer)
				{
					meshRenderer = gameObject.AddComponent<MeshRenderer>();
				}
			}
			
			// Without an atlas, the paginated path leaves the previous mesh and material in place.
			if( atlas != null)
			{
				Material atlasMaterial = atlas.GetActiveMaterial(true);
				
				Vector2[] pageUVs    = new Vector2[4];
				// The dot count is every entry in the panel's Children.
				int numPages		 = sp.Children.Count;
				float pageWidth      = 0.0f;
				float pageHeight     = 0.0f;

				UIAtlas.SpriteUVs pageIndicatorCoords = atlas.GetNamedSpriteUVs(pageIndicator);
				
				// If the indicator sprite lookup returns null, width and height stay 0 and every
				// dot collapses to a zero-size quad.
				if( pageIndicatorCoords != null)
				{
					pageUVs[0] = new Vector2(pageIndicatorCoords.left, pageIndicatorCoords.top);
					pageUVs[1] = new Vector2(pageIndicatorCoords.right, pageIndicatorCoords.top);
					pageUVs[2] = new Vector2(pageIndicatorCoords.left, pageIndicatorCoords.bottom);
					pageUVs[3] = new Vector2(pageIndicatorCoords.right, pageIndicatorCoords.bottom);
					pageWidth =  pageIndicatorCoords.sourceWidth;
					pageHeight = pageIndicatorCoords.sourceHeight;
				}

				// Dots sit one dot width apart, so n dots span (2n - 1) widths. Example: 3 dots 10
				// px wide span 50 px, centred by subtracting 25 from the render rect's horizontal
				// midpoint.
				float indicatorMeshWidth = ((numPages + (numPages - 1)) * (pageWidth));
				// The render rect's edges come from the pivot: left is -pivot.x * width, so a
				// pivot of 0.5 on a 400 wide control spans -200 to 200.
				Vector3 pivot = renderTransform.pivot;
				float marginLeft   = -pivot.x * _renderSize.width;
				float marginBottom = -pivot.y * _renderSize.height;
				float marginRight = (marginLeft + _renderSize.width);
				float marginTop = (marginBottom + _renderSize.height);
				marginLeft = (marginLeft + marginRight) / 2.0f - (indicatorMeshWidth / 2.0f);
				// The row's top sits one dot height below the top edge, moved further by the
				// definition-adjusted pageIndicatorAdjust.
				marginBottom = (marginTop - pageHeight) - UIUtility.AdjustForDefinition(pageIndicatorAdjust);

				mesh.Clear();
				
				// make sure w is opposite sigh from self
				marginBottom = -marginBottom;
				marginTop = -marginTop;
				
				// invert Y
				pageUVs[0].y = 1.0f - pageUVs[0].y;
				pageUVs[1].y = 1.0f - pageUVs[1].y;
				pageUVs[2].y = 1.0f - pageUVs[2].y;
				pageUVs[3].y = 1.0f - pageUVs[3].y;

				
				Vector2[] vUVs        = new Vector2[numPages * 4];
				Vector3[] vVerts		= new Vector3[numPages * 4];
				Color[] vColors      = new Color[numPages*4];
				int[] vTriangles     = new int[numPages * 6];
				
				float bias           = 0.0f;  // used to make active page icon fade in
				
				// figure out which page is active and fade in/out that one
				if( sp.Orientation == UIStackPanel.OrientationType.Horizontal)
				{
					// bias is the target's fractional page index, taken from targetPos, so the
					// highlight follows the destination rather than the eased position. Example:
					// extent width 960, 3 pages and target x 320 give bias 1, so dot 1 is opaque
					// and dots 0 and 2 have alpha 0.5. Target x 480 gives 1.5, with alpha 0.75 on
					// dots 1 and 2.
					bias = (targetPos.x / extentSize.width ) * (float)numPages;	
				}
				else
				{
					// The vertical case negates y because vertical scroll offsets are zero or
					// negative.
					bias = (-targetPos.y / extentSize.height) * (float)numPages;	
				}
				
				for (int i = 0; i < numPages; ++i)
				{
					float delta = Mathf.Clamp( Mathf.Abs( i - bias), 0.0f, 1.0f);
                    for (int j = 0; j < 4; ++j)
                    {
                        vUVs[(i * 4) + j] = pageUVs[j];
                    }
					// Each dot steps down from marginBottom by pageHeight at a fixed z of -20.
					vVerts[i*4+0]    = new Vector3(marginLeft, marginBottom, -20.0f);
					vVerts[i*4+1]    = new Vector3(marginLeft + pageWidth, marginBottom, -20.0f);
					vVerts[i*4+2]    = new Vector3(marginLeft, marginBottom - pageHeight, -20.0f);
					vVerts[i*4+3]    = new Vector3(marginLeft + pageWidth, marginBottom - pageHeight, -20.0f);
					
					vColors[i*4+0]   = new Color(1.0f, 1.0f, 1.0f, 1.0f - (delta * 0.5f));
					vColors[i*4+1]   = new Color(1.0f, 1.0f, 1.0f, 1.0f - (delta * 0.5f));
					vColors[i*4+2]   = new Color(1.0f, 1.0f, 1.0f, 1.0f - (delta * 0.5f));
					vColors[i*4+3]   = new Color(1.0f, 1.0f, 1.0f, 1.0f - (delta * 0.5f));

					for (int j = 0; j < 6; j++)
					{
						// Shifts the shared quad indices to this dot's four vertices; for example,
						// dot 2 uses 8 to 11.
						vTriangles[i*6+j] = meshTriangles[j] + i * 4;
					}
					
					marginLeft = marginLeft + (pageWidth * 2.0f);  // even gap between pages
				}

				mesh.vertices = vVerts;
				mesh.uv = vUVs;
				mesh.colors = vColors;
				mesh.triangles = vTriangles;
				
				meshFilter.mesh = mesh;
				
				if (atlasMaterial)
				{
					// create a material instance so we can attach different src blend modes
					if( material == null || material.name != atlasMaterial.name)
					{
						// A copy is made only when none exists or the atlas material's name
						// differs, so rebuilds reuse it. The copy swaps the VERTEX_COLOUR_OFF
						// keyword for VERTEX_COLOUR_ON without touching the atlas material.
						material = new Material(atlasMaterial);
						
						List<string> keywords = new List<string>(material.shaderKeywords);
						keywords.Remove("VERTEX_COLOUR_OFF");
						keywords.Add("VERTEX_COLOUR_ON");
						material.shaderKeywords = keywords.ToArray();
					}
				}
				// If the atlas has no active material, the existing copy, possibly null, stays
				// assigned.
				meshRenderer.sharedMaterial = material;
			}
		}
		else
		{

			if( borderDrawer == null)
			{
				borderDrawer = new UIBorderDrawer();
			}
			
			Size renderSize = this.RenderSize;
			
			if( mesh == null)
			{
				mesh = new Mesh();
				
				mesh.MarkDynamic();
			}
			
			if( meshFilter == null)
			{
				meshFilter = gameObject.GetComponent<MeshFilter>();
				
				if (!meshFilter)
				{
					meshFilter = gameObject.AddComponent<MeshFilter>();
				}
			}
            
			if( meshRenderer == null)
			{
				meshRenderer = gameObject.GetComponent<MeshRenderer>();
				
				if (!meshRenderer)
				{
					meshRenderer = gameObject.AddComponent<MeshRenderer>();
				}
			}

			float sliderScale, sliderOffset;
		
			UIBorderDrawer.DataIN borderDataIN = new UIBorderDrawer.DataIN();
			// Each bar piece is built into its own output, then all are merged into
			// borderDataTHEOUT with shifted indices.
			UIBorderDrawer.DataOUT[ ] borderDataOUTs = new UIBorderDrawer.DataOUT[(int)ScrollBarTypes.NumScrollBarTypes];
			
			for (int i = 0; i < (int)ScrollBarTypes.NumScrollBarTypes; i++)
			{
				borderDataOUTs[i] = new UIBorderDrawer.DataOUT();
			}
			
			UIBorderDrawer.DataOUT borderDataTHEOUT = new UIBorderDrawer.DataOUT();
			borderDataTHEOUT.meshVertices = new List<Vector3>(0);
			borderDataTHEOUT.meshColours = new List<Color>(0);
			borderDataTHEOUT.meshUVs = new List<Vector2>(0);
			borderDataTHEOUT.meshTriangles = new List<int>(0);
			
			borderDataIN.atlas = atlas;
			borderDataIN.colour = Color.white;
			borderDataIN.fill = true;
			// The renderer uses this atlas material, or none, once the mesh is assembled.
			borderDataIN.material = atlas ? atlas.GetActiveMaterial(true) : null;
			borderDataIN.type = UIBorder.BorderType.NineSlice;
		
			// Removing the other bar's thickness makes each track stop short of the corner where
			// the bars would meet.
			if (computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible)
				renderSize.width -= verticalScrollBarWidth;
			if (computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible)
				renderSize.height -= horizontalScrollBarHeight;
			
			// vertical background/scrollbar
			if (computedVerticalScrollBarVisibility == UIElement.VisibilityType.Visible && atlas)
			{
				UIAtlas.SpriteInfo spriteInfo;
				UIAtlas.SpriteUVs spriteCoords;
				RectOffset borderOffsets;
				Size spriteSizeInPixels, innerSize;
				
				// The track hugs the right edge of the pivot-based render rect and spans the
				// reduced height minus twice VerticalBackgroundAdjust. It goes into slot HorzBkg
				// (2), which only fixes its place in the concatenation order.
				spriteInfo = atlas.GetNamedSpriteInfo(verticalBackground);
				spriteCoords = atlas.GetNamedSpriteUVs(verticalBackground);
				if( spriteCoords != null)
				{
					borderOffsets = atlas.GetBorderSizeInPixels( spriteInfo, spriteCoords);
					spriteSizeInPixels = atlas.GetSizeInPixels(spriteCoords);						
					innerSize = new Size( renderSize.width, renderSize.height - (2.0f * VerticalBackgroundAdjust));
					float horzSBposn =  (-RenderTransform.pivot.x*this.RenderSize.width)+(this.RenderSize.width-spriteSizeInPixels.width);
					float vertSBposn = (-RenderTransform.pivot.y*this.RenderSize.height)+verticalBackgroundAdjust;
					borderDataIN.border = new RectOffset( borderOffsets.left, borderOffsets.right, borderOffsets.top, borderOffsets.bottom);
					borderDataIN.outer = new Rect(
						horzSBposn,
						vertSBposn,
						spriteSizeInPixels.width,
						innerSize.height);
					borderDataIN.atlasSprite = verticalBackground;
					borderDrawer.BuildMesh( this, clipStatus, borderDataIN, ref borderDataOUTs[(int)ScrollBarTypes.HorzBkg]);
				}
				
				spriteCoords = atlas.GetNamedSpriteUVs( verticalSlider);
                if (spriteCoords != null)
                {
					borderOffsets = atlas.GetBorderSizeInPixels( spriteInfo, spriteCoords);
					spriteSizeInPixels = atlas.GetSizeInPixels(spriteCoords);					
					// borderDataIN.border still holds the track's border here, because the
					// slider's own border replaces it only a few lines below.
					innerSize = new Size( renderSize.width, renderSize.height - (borderDataIN.border.top + borderDataIN.border.bottom - 2.0f * (verticalSliderAdjust - verticalBackgroundAdjust)));
					
					// Example: a 400 high view over a 1000 high child gives scale 0.4, and scroll
					// y -300 gives offset min(600, 300) / 1000 = 0.3. Overshoot past the top
					// (positive y) maps to offset 0.
					sliderScale = renderSize.height / Mathf.Max( renderSize.height, child.DesiredSize.height);	
					sliderOffset = Mathf.Max( 0.0f, Mathf.Min(child.DesiredSize.height - renderSize.height, Mathf.Max( -scrollPosition.y, 0.0f)) / Mathf.Max( renderSize.height, child.DesiredSize.height) );
					
					// adjust if scrolling content outside this panel's boundaries
					if (ExtentSizeOverrideValid)
					{
						// With an extent override, the offset goes through
						// UIUtility.AdjustForDefinition, and at DefinitionScalar 2 it is first
						// recomputed with the travel reduced by innerSize.height and divided by
						// the scalar.
						if (UIManager.DefinitionScalar == 2.0f)
						{
							sliderOffset = Mathf.Max( 0.0f, Mathf.Min((child.DesiredSize.height - renderSize.height - innerSize.height) / UIManager.DefinitionScalar, Mathf.Max( -scrollPosition.y, 0.0f)) / Mathf.Max( renderSize.height, child.DesiredSize.height) );
						}
						sliderOffset = UIUtility.AdjustForDefinition(sliderOffset);
					}
					
					// The slider starts at the track base plus its fractional share of the travel,
					// plus the track's top border and the difference between the two adjusts.
					float horzSPosn = (-RenderTransform.pivot.x*this.RenderSize.width)+(this.RenderSize.width-spriteSizeInPixels.width);
					float vertSPosn = (-RenderTransform.pivot.y*this.RenderSize.height)
						+(innerSize.height*sliderOffset)+borderDataIN.border.top-verticalSliderAdjust+verticalBackgroundAdjust;
					borderDataIN.border = new RectOffset( borderOffsets.left, borderOffsets.right, borderOffsets.top, borderOffsets.bottom);
					borderDataIN.outer = new Rect(
						horzSPosn,
						vertSPosn,
						spriteSizeInPixels.width,
						innerSize.height * sliderScale);
					if (ExtentSizeOverrideValid)
					{
						borderDataIN.outer.height = UIUtility.AdjustForDefinition(borderDataIN.outer.height);
					}
					borderDataIN.atlasSprite = verticalSlider;
					borderDrawer.BuildMesh( this, clipStatus, borderDataIN, ref borderDataOUTs[(int)ScrollBarTypes.HorzSld]);
				}
			
			}
			
			// horizontal background/scrollbar
			if( computedHorizontalScrollBarVisibility == UIElement.VisibilityType.Visible && atlas)
			{
				UIAtlas.SpriteInfo spriteInfo;
				UIAtlas.SpriteUVs spriteCoords;
				RectOffset borderOffsets;
				Size spriteSizeInPixels, innerSize;
				
				// The horizontal pieces reuse the vertical branch's pattern: the track starts
				// HorizontalBackgroundAdjust left of the pivot-based left edge, spans the width
				// minus twice that adjust, sits at the top or bottom edge by location, and goes to
				// slot VertBkg (0).
				spriteInfo = atlas.GetNamedSpriteInfo(horizontalBackground);
				spriteCoords = atlas.GetNamedSpriteUVs(horizontalBackground);				
				
				if( spriteCoords != null)
				{
					borderOffsets = atlas.GetBorderSizeInPixels( spriteInfo, spriteCoords);
					spriteSizeInPixels = atlas.GetSizeInPixels(spriteCoords);						
					innerSize = new Size( renderSize.width - (2.0f * horizontalBackgroundAdjust), renderSize.height);
					float horzSBposn = (-RenderTransform.pivot.x*this.RenderSize.width)-horizontalBackgroundAdjust;
					float vertSBposn;
					if( horizontalScrollBarLocation == ScrollBarLocationType.Top) 
					{
						// at top
						vertSBposn = (-RenderTransform.pivot.y*this.RenderSize.height);
					} 
					else 
					{
						vertSBposn = (-RenderTransform.pivot.y*this.RenderSize.height)+(this.RenderSize.height-spriteSizeInPixels.height); 
					}
					borderDataIN.border = new RectOffset( borderOffsets.left, borderOffsets.right, borderOffsets.top, borderOffsets.bottom);
					borderDataIN.outer = new Rect(
						horzSBposn,
						vertSBposn,
						innerSize.width,
						spriteSizeInPixels.height);
					borderDataIN.atlasSprite = horizontalBackground;
					borderDrawer.BuildMesh( this, clipStatus, borderDataIN, ref borderDataOUTs[(int)ScrollBarTypes.VertBkg]);
				}

				spriteCoords = atlas.GetNamedSpriteUVs( horizontalSlider);
                if (spriteCoords != null)
                {
					borderOffsets = atlas.GetBorderSizeInPixels( spriteInfo, spriteCoords);
					spriteSizeInPixels = atlas.GetSizeInPixels(spriteCoords);						
					innerSize = new Size( renderSize.width - (borderDataIN.border.left + borderDataIN.border.right - 2.0f * (horizontalSliderAdjust - horizontalBackgroundAdjust)), renderSize.height);
					// Example: a 400 wide view over a 1600 wide child gives scale 0.25, and scroll
					// x 300 gives offset min(1200, 300) / 1600 = 0.1875.
					sliderScale = renderSize.width / Mathf.Max( renderSize.width, child.DesiredSize.width);	
					sliderOffset = Mathf.Max( 0.0f, Mathf.Min(child.DesiredSize.width - renderSize.width, Mathf.Max( scrollPosition.x, 0.0f)) / Mathf.Max( renderSize.width, child.DesiredSize.width) );
					
					if (ExtentSizeOverrideValid)
					{
						sliderOffset = UIUtility.AdjustForDefinition(sliderOffset);
					}
					
					float horzSRtPosn = (-RenderTransform.pivot.x*this.RenderSize.width)
						+(innerSize.width*sliderOffset)+borderDataIN.border.left-horizontalSliderAdjust+horizontalBackgroundAdjust;
					float vertSRtPosn;
					if( horizontalScrollBarLocation == ScrollBarLocationType.Top) 
					{
						vertSRtPosn = (-RenderTransform.pivot.y*this.RenderSize.height);
					} 
					else 
					{
						vertSRtPosn = (-RenderTransform.pivot.y*this.RenderSize.height)+(this.RenderSize.height-spriteSizeInPixels.height); 
					}
					borderDataIN.border = new RectOffset( borderOffsets.left, borderOffsets.right, borderOffsets.top, borderOffsets.bottom);
					borderDataIN.outer = new Rect(
						horzSRtPosn,
						vertSRtPosn,
						innerSize.width * sliderScale,
						spriteSizeInPixels.height);
					if (ExtentSizeOverrideValid)
					{
						borderDataIN.outer.width = UIUtility.AdjustForDefinition(borderDataIN.outer.width);
					}
					borderDataIN.atlasSprite = horizontalSlider;
					borderDrawer.BuildMesh( this, clipStatus, borderDataIN, ref borderDataOUTs[(int)ScrollBarTypes.VertSld]);
				}
			}
			
			// assemble mesh
			int vertoffs = 0;
			// Pieces are appended in slot order, each shifting its triangle indices by the
			// vertices already added. Example: if the first piece has 16 vertices, the next
			// piece's index 0 becomes 16. Slots with a null vertex list are skipped.
			for (int j = 0; j < (int)ScrollBarTypes.NumScrollBarTypes; j++)
			{
				if (borderDataOUTs[j].meshVertices != null)
				{
					for (int k = 0; k < borderDataOUTs[j].meshTriangles.Count; k++)
					{
						borderDataOUTs[j].meshTriangles[k] += vertoffs;
					}
					borderDataTHEOUT.meshVertices.AddRange( borderDataOUTs[j].meshVertices);
					borderDataTHEOUT.meshColours.AddRange( borderDataOUTs[j].meshColours);
					borderDataTHEOUT.meshUVs.AddRange( borderDataOUTs[j].meshUVs);
					borderDataTHEOUT.meshTriangles.AddRange( borderDataOUTs[j].meshTriangles);
					vertoffs += borderDataOUTs[j].meshVertices.Count;
				}
			}				
			mesh.Clear();
			mesh.vertices = (borderDataTHEOUT.meshVertices != null) ? borderDataTHEOUT.meshVertices.ToArray() : null;
			mesh.colors = (borderDataTHEOUT.meshColours != null) ? borderDataTHEOUT.meshColours.ToArray() : null;
			mesh.uv = (borderDataTHEOUT.meshUVs != null) ? borderDataTHEOUT.meshUVs.ToArray() : null;
			mesh.triangles = (borderDataTHEOUT.meshTriangles != null) ? borderDataTHEOUT.meshTriangles.ToArray() : null;
			
			if (borderDataIN.material)
			{
				meshRenderer.sharedMaterial = borderDataIN.material;
			}
			else
			{
				meshRenderer.sharedMaterial = null;
			}	
			meshFilter.mesh = mesh;

		}

	}

	public bool ConstrainMouseCaptureX
	{
		set { constrainMouseCaptureX = value; }
	}
	
	public bool ConstrainMouseCaptureY
	{
		set { constrainMouseCaptureY = value; }
	}
	
	/// <summary>
	/// Order matters: the bounds are refreshed before capture moves the target, and
	/// UpdateViewPosition then clamps and eases. While the control is focused but not capturing, a
	/// capture begins only when the pointer lies inside the control's render rectangle.
	/// </summary>
	public void ScrollUpdate_Update()
	{    
		UpdateViewExtents();

		if (mouseCaptured)
		{
			UpdateMouseCapture();
		}
		else if (hasFocus)
		{
       		Rect rect = UIUtility.CalculateRenderRect(this);
			rect.height = Mathf.Abs(rect.height);
			
			float shrinkX = 0;
			float shrinkY = 0;
			if (!constrainMouseCaptureX)
				shrinkX = -2048;
			if (!constrainMouseCaptureY)
				shrinkY = -2048;
			
			rect = Helper.ShrinkRect(rect, shrinkX, shrinkY);
			
			Vector3 pos = Input.mousePosition;
			// The rectangle test needs top-down y, whereas the capture code uses the pointer's y
			// as Unity reports it.
			pos.y       = (float)Screen.height - pos.y;
			pos         = ScaleMousePosition(pos);

			if (rect.Contains(pos))
			{
				BeginMouseCapture(Vector2.zero);
			}
		}
		UpdateViewPosition();
	}
	
	/// <summary>
	/// Maps screen pixels into the root's minimum-size space and then applies the definition
	/// adjustment. Example: 1920 screen pixels wide and MinWidth 960 halve x before the adjustment.
	/// </summary>
	private Vector3 ScaleMousePosition(Vector3 pos)
	{
		return new Vector3( UIUtility.AdjustForDefinition(pos.x * (root.MinWidth / (float)Screen.width)), UIUtility.AdjustForDefinition(pos.y * (root.MinHeight / (float)Screen.height)), pos.z);
	}

	/// <summary>
	/// Start and previous positions both come from the live pointer, so the first
	/// UpdateMouseCapture moves only by motion after this call.
	/// </summary>
	private void BeginMouseCapture(Vector2 pos)
	{
		mouseCaptureStartPos = ScaleMousePosition(Input.mousePosition);
		mouseCapturePrevPos  = ScaleMousePosition(Input.mousePosition);

		mouseCaptured = true;
		hasFocus      = true;
	}

	private void EndMouseCapture(Vector2 pos)
	{
		mouseCaptured         = false;
		hasFocus              = false;
		mouseCaptureDragDelta = Vector3.zero;
	}

	/// <summary>
	/// Each frame's movement is amplified by its own size relative to an eighth of the viewport.
	/// Example: viewWidth 800 makes the divisor 100, so a 10 unit move scrolls 11 and a 50 unit
	/// move scrolls 75. A disabled axis gets no movement, and this frame's move is applied before a
	/// button release ends capture.
	/// </summary>
	private void UpdateMouseCapture()
	{	
		Vector3 scrpnt = ScaleMousePosition(Input.mousePosition);
		Vector3 delta = (scrpnt - mouseCapturePrevPos);
 		mouseCapturePrevPos = scrpnt;

		mouseCaptureDragDelta = scrpnt - mouseCaptureStartPos;
		
		Vector3 newMove = Vector3.zero;
		
		if (horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
			newMove.x = ( 1.0f + Mathf.Abs(delta.x) / (viewWidth  / 8.0f)) * delta.x;

		if (verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
			newMove.y = ( 1.0f + Mathf.Abs(delta.y) / (viewHeight / 8.0f)) * delta.y;	
			
		// Subtracting makes the target move against the pointer, measured with the pointer's y as
		// reported by Unity.
		targetPos -= newMove;
		
		if (Input.GetMouseButtonUp(0))
		{
			EndMouseCapture( Vector2.zero);
		}
	}


	private void UpdateViewPosition()
	{
		// The step is 0.1 of the remaining distance at 60 fps and 0.2 at 30 fps. The factor caps
		// at 1.0 for frames of 1/6 s or longer, so a long frame jumps straight to the target.
		currentPos += ((targetPos - currentPos) * (damping * Mathf.Min(Time.deltaTime * 60.0f, 10.0f)));
		
		float dragDeltaX = Mathf.Abs(mouseCaptureDragDelta.x);
		float dragDeltaY = Mathf.Abs(mouseCaptureDragDelta.y);
		
		// During a drag, the target may overshoot the x bounds by the drag distance, up to half
		// the viewport width.
		if( dragDeltaX > viewWidth / 2)
		{
			dragDeltaX = viewWidth / 2;
		}
		
		// half viewport height unless panel extent is less than viewport height already
		float minExtent = viewHeight / 2.0f;
		// Vertical overshoot is capped at half the viewport height, or a quarter when the content
		// fits in the viewport. Example: view 400 with content 300 allows 100.
		if (Mathf.Abs(panelMax.y - panelMin.y) <= viewHeight)
		{
			minExtent = viewHeight / 4.0f;
		}
		if( dragDeltaY > minExtent)
		{
			dragDeltaY = minExtent;
		}
		
		// Example: extent 1200, view 400 and no drag clamp x to 0 through 800; content narrower
		// than the view gives an upper limit of only the drag overshoot.
		if (targetPos.x > Mathf.Max(viewWidth, panelMax.x) + dragDeltaX - viewWidth)
			targetPos.x = Mathf.Max(viewWidth, panelMax.x) + dragDeltaX - viewWidth;
		if (targetPos.x < panelMin.x - dragDeltaX)
			targetPos.x = panelMin.x - dragDeltaX;
		
		// The clamps match SetTargetPosition's plus overshoot, and the branch only decides whether
		// the upper or lower limit is applied last when they cross.
		if (contentIsTopAligned)
		{
			if (targetPos.y <= panelMin.y + viewHeight - dragDeltaY)
				targetPos.y = panelMin.y + viewHeight - dragDeltaY;
			if (targetPos.y > panelMax.y + dragDeltaY)
				targetPos.y = panelMax.y + dragDeltaY;
		}
		else
		{
			if (targetPos.y > panelMax.y + dragDeltaY)
				targetPos.y = panelMax.y + dragDeltaY;
			if (targetPos.y < panelMin.y + viewHeight - dragDeltaY)
			{
				
				targetPos.y = panelMin.y + viewHeight - dragDeltaY;
			}
		}
		
		Vector2 scrollPos = ScrollPosition;
		
		// A disabled axis keeps its current ScrollPosition whatever currentPos holds.
		if (horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
			scrollPos.x = currentPos.x;
		if (verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
			scrollPos.y = currentPos.y;
		
		ScrollPosition = scrollPos;
		
		// Snapping retargets only when no drag is captured, so the user's drag is not pulled
		// toward a child mid-gesture.
		if( snapToNearestChild )
		{
			FindNearestChildElement(!mouseCaptured);
		}
		
	}
	
	/// <summary>
	/// Returns how many child widths the scroll x lies past the nearest child's offset, or 0
	/// without one. Example: scroll x 500, offset 480, width 40 and scalar 1 give 0.5.
	/// </summary>
	public float nearestChildDistance()
	{
		if( nearestChildElement )
		{
			float horizDelta = (scrollPosition.x - nearestChildElement.RenderOffset.x) / ((nearestChildElement.Width) * UIManager.DefinitionScalar);
			return horizDelta;
		}
		return 0.0f;
	}
	
	/// <summary>
	/// Clamps through SetTargetPosition and then jumps the eased position to the clamped target, so
	/// there is no animation.
	/// </summary>
	public void SetFocusPosition(Vector3 pos)
	{
		SetTargetPosition(pos);
		currentPos = targetPos;
	}
	
	/// <summary>
	/// Shifts the position so the given item ends up centred in the viewport. Example: x 1000, size
	/// 200 and viewWidth 800 give 1000 - 400 + 100 = 700. It uses the viewport size from the last
	/// extents refresh.
	/// </summary>
	public void SetFocusPositionCentred(Vector3 pos, Vector3 size)
	{
		pos.x = pos.x - (viewWidth * 0.5f) + (size.x * 0.5f);
		pos.y = pos.y - (viewHeight * 0.5f) + (size.y * 0.5f);
		SetFocusPosition(pos);
	}
	
	public Vector3 GetTargetPosition()
	{
		return targetPos;
	}
	
	/// <summary>
	/// Clamps without drag overshoot. immediate copies the position before clamping, so currentPos
	/// can start outside the bounds and ease back.
	/// </summary>
	public void SetTargetPosition(Vector3 pos, bool immediate = false)
	{
		UpdateViewExtents();
		targetPos = pos;
		
		if (immediate)
		{
			currentPos = targetPos;
		}

		// If the extent is narrower than the view, the upper limit is negative and the following
		// lower clamp wins. Example: extent 300 and view 400 first give -100, then 0.
		if (targetPos.x > panelMax.x - viewWidth)
			targetPos.x = panelMax.x - viewWidth;
		if (targetPos.x < panelMin.x)
			targetPos.x = panelMin.x;
		if (contentIsTopAligned)
		{
			if (targetPos.y < panelMin.y + viewHeight)
				targetPos.y = panelMin.y + viewHeight;
			if (targetPos.y > panelMax.y)
				targetPos.y = panelMax.y;
		}
		else
		{
			if (targetPos.y > panelMax.y)
				targetPos.y = panelMax.y;
			if (targetPos.y < panelMin.y + viewHeight)
				targetPos.y = panelMin.y + viewHeight;
		}


	}
	
	/// <summary>
	/// The short-content check compares against viewHeight as left by the previous call, since
	/// viewWidth and viewHeight are refreshed after it. Example: extent height 300 and view 400 set
	/// panelMin.y to -400, which pins y to 0.
	/// </summary>
	private void UpdateViewExtents()
	{
		panelMin.x = 0.0f;
		panelMax.x = ExtentSizeOverrideValid ? ExtentSizeOverride.width : ExtentSize.width;
		panelMin.y = ExtentSizeOverrideValid ? -ExtentSizeOverride.height : -ExtentSize.height;
		panelMax.y = 0.0f;

		if (Mathf.Abs(panelMin.y) < viewHeight)
			panelMin.y = -viewHeight;

		viewWidth  = ViewportSize.width;
		viewHeight = ViewportSize.height;
	}
	
	
	private void FindNearestChildElement(bool setTargetPos)
	{
		// figure out which child is closest to top or center of the screen
		UIStackPanel stackpanel = GetComponentInChildren<UIStackPanel>();
		
		// Searches the whole child hierarchy for a UIStackPanel; without one, nearestChildElement
		// keeps its previous value.
		if( stackpanel )
		{
			nearestChildElement = null;
	
			var minMagnitude = float.MaxValue;
			Vector2 scrollOffset       = scrollPosition;
			// Negating y brings the scroll offset into the same positive-down sense as the
			// children's RenderOffset.
			scrollOffset.y             = -scrollOffset.y;
			List<UIElement> elements   = stackpanel.Children;
	
			var rtElemCheck = Vector2.zero;
			switch( snapLocation)
			{
			case SnapLocationType.VerticalTop:
				rtElemCheck.y = 0.0f;
				break;
			case SnapLocationType.VerticalCenter:
				rtElemCheck.y = RenderSize.height / 2.0f;
				break;
			case SnapLocationType.VerticalBottom:
				rtElemCheck.y = RenderSize.height;
				break;
			case SnapLocationType.HorizontalLeft:
				rtElemCheck.x = 0.0f;
				break;
			case SnapLocationType.HorizontalCenter:
				rtElemCheck.x = RenderSize.width / 2.0f;
				break;
			case SnapLocationType.HorizontalRight:
				rtElemCheck.x = RenderSize.width;
				break;
			}
		
			foreach (var element in elements)
			{
				// Inactive or collapsed children are never chosen as the snap target.
				if( !element.gameObject.activeSelf || element.Visibility == VisibilityType.Collapsed)
				{
					continue;
				}
				var localPos = Vector2.zero;
	
				switch( snapLocation)
				{
				case SnapLocationType.VerticalTop:
					localPos.y = 0.0f;
					break;
				case SnapLocationType.VerticalCenter:
					localPos.y = element.RenderSize.height / 2.0f;
					break;
				case SnapLocationType.VerticalBottom:
					localPos.y = element.RenderSize.height;
					break;
				case SnapLocationType.HorizontalLeft:
					localPos.x = 0.0f;
					break;
				case SnapLocationType.HorizontalCenter:
					localPos.x = element.RenderSize.width / 2.0f;
					break;
				case SnapLocationType.HorizontalRight:
					localPos.x = element.RenderSize.width;
					break;
				}
	
				// Distance between the viewport anchor, shifted by scroll, and the same anchor on
				// the child; the smallest distance wins, and on a tie the first such child is
				// kept.
				var offset = (scrollOffset + rtElemCheck) - (element.RenderOffset + localPos);
				var  magnitude = offset.magnitude;
				if (magnitude < minMagnitude)
				{
					minMagnitude = magnitude;
					nearestChildElement = element;
				}
			}
	
			// The snap only moves the target while the scroll position is already within half of
			// the child's size, along the panel's orientation, from the target. A faster scroll
			// therefore runs on until it slows near the target.
			if( setTargetPos && nearestChildElement )
			{
				float delta = (scrollPosition - new Vector2(targetPos.x, targetPos.y)).magnitude;
				
				float childmag = 0.0f;
				if (stackpanel.Orientation == UIStackPanel.OrientationType.Vertical)
				{
					childmag = nearestChildElement.RenderSize.height;
				}
				else
				{
					childmag = nearestChildElement.RenderSize.width;
				}
				
				if( delta < childmag/2.0f )
				{
					targetPos = nearestChildElement.RenderOffset;
					
					switch( snapLocation)
					{
					case SnapLocationType.VerticalTop:
						break;
					case SnapLocationType.VerticalCenter:
						// Example: a 600 high viewport and a 200 high child lift the target by
						// 200, so the child sits centred.
						targetPos.y -= ((RenderSize.height - nearestChildElement.RenderSize.height) / 2.0f);
						break;
					case SnapLocationType.VerticalBottom:
						targetPos.y -= (RenderSize.height - nearestChildElement.RenderSize.height);
						break;
					case SnapLocationType.HorizontalLeft:
						break;
					case SnapLocationType.HorizontalCenter:
						targetPos.x -= ((RenderSize.width - nearestChildElement.RenderSize.width) / 2.0f);
						break;
					case SnapLocationType.HorizontalRight:
						targetPos.x -= (RenderSize.width - nearestChildElement.RenderSize.width);
						break;
					}
					
					// Negated back to the scroll convention; the snapped target bypasses
					// SetTargetPosition, and the next UpdateViewPosition clamps it.
					targetPos.y = -targetPos.y;
				}
			}
		}
	}

}
