/*
 * Lets the pointer drag a UI element, either this control or an assigned root element, by writing
 * its Offset, then animates it back to a zero offset after release. OnClick records a start point
 * with the target's current Offset taken out and raises the target's ZIndex. Each OnDrag turns the
 * pointer position into a new Offset, locks it to the chosen axis and clamps it inside the parent.
 * It also nudges the nearest enclosing UIScrollViewer when the target nears that viewer's edges.
 * OnRelease or OnLeave arm releaseTimer, and Update then eases Offset from releaseOffset to zero,
 * restoring the saved ZIndex when the timer reaches zero.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Drag control.
/// </summary>
public class UIDragControl : UIControl
{
	public enum DragAxisType
	{
		X,
		Y,
		XY
	}

	[SerializeField]
	private DragAxisType dragAxis = DragAxisType.XY;

	[SerializeField]
	private UIElement dragRootElement = null;

	[SerializeField]
	private int dragZOffset = 0;

	[SerializeField]
	private bool releaseReset = true;

	[SerializeField]
	private ZALVATIA.EasingFunctions.EaseType releaseEaseType = ZALVATIA.EasingFunctions.EaseType.QuadEaseInOut;

	[SerializeField]
	private float releaseDuration = 0.5f;

	[SerializeField]
	private bool constrainToDragParent = true;

	/// <summary>
	/// Easing curve used by Update; its type is set from releaseEaseType in Awake and again
	/// whenever ReleaseEaseType changes.
	/// </summary>
	private ZALVATIA.EaseValue releaseEaseValue = new ZALVATIA.EaseValue();

	/// <summary>
	/// Seconds left in the return animation; any value above zero means Update is animating Offset
	/// back toward zero.
	/// </summary>
	private float releaseTimer = 0;
	/// <summary>
	/// Offset the return animation starts from; it is captured on release or leave, or set directly
	/// through ReleaseOffset.
	/// </summary>
	private Vector2 releaseOffset = Vector2.zero;

	/// <summary>
	/// Pointer start point, in the same space OnDrag converts to, with the target's click-time
	/// Offset removed, so subtracting it gives an absolute Offset rather than a per-event delta.
	/// </summary>
	private Vector2 dragStartPosition = Vector2.zero;
	private Vector2 previousDragPosition = Vector2.zero;
	/// <summary>
	/// Path length of the pointer since the last click, summed from the deltas between drag events.
	/// </summary>
	private float totalDragDistance = 0;
	/// <summary>
	/// ZIndex of the target before the click raised it by dragZOffset; it is written back when the
	/// return animation ends.
	/// </summary>
	private int oldZIndex = 0;

	#region Properties
	public DragAxisType DragAxis
	{
		get
		{
			return dragAxis;
		}

		set
		{
			if (dragAxis != value)
			{
				dragAxis = value;
				NotifyPropertyChanged("DragAxis");
			}
		}
	}

	public UIElement DragRootElement
	{
		get
		{
			return dragRootElement;
		}

		set
		{
			if (dragRootElement != value)
			{
				dragRootElement = value;
				NotifyPropertyChanged("DragRootElement");
			}
		}
	}

	public int DragZOffset
	{
		get
		{
			return dragZOffset;
		}

		set
		{
			if (dragZOffset != value)
			{
				dragZOffset = value;
				NotifyPropertyChanged("DragZOffset");
			}
		}
	}

	public bool ReleaseReset
	{
		get
		{
			return releaseReset;
		}

		set
		{
			if (releaseReset != value)
			{
				releaseReset = value;
				NotifyPropertyChanged("ReleaseReset");
			}
		}
	}

	public ZALVATIA.EasingFunctions.EaseType ReleaseEaseType
	{
		get
		{
			return releaseEaseType;
		}

		set
		{
			if (releaseEaseType != value)
			{
				releaseEaseType = value;
				NotifyPropertyChanged("ReleaseEaseType");
			}
		}
	}

	public float ReleaseDuration
	{
		get
		{
			return releaseDuration;
		}

		set
		{
			if (releaseDuration != value)
			{
				releaseDuration = value;
				NotifyPropertyChanged("ReleaseDuration");
			}
		}
	}

	public bool ConstrainToDragParent
	{
		get
		{
			return constrainToDragParent;
		}

		set
		{
			if (constrainToDragParent != value)
			{
				constrainToDragParent = value;
				NotifyPropertyChanged("ConstrainToDragParent");
			}
		}
	}

	/// <summary>
	/// Falls back to this control when no root element is assigned; Unity's implicit bool test also
	/// treats a destroyed element as unassigned.
	/// </summary>
	public UIElement DragTarget
	{
		get
		{
			if (dragRootElement)
			{
				return dragRootElement;
			}
			else
			{
				return this;
			}
		}
	}

	/// <summary>
	/// Write-only; lets other code choose where the next return animation starts, but OnRelease and
	/// OnLeave overwrite it when releaseReset is true.
	/// </summary>
	public Vector2 ReleaseOffset
	{
		set
		{
			releaseOffset = value;
		}
	}

	/// <summary>
	/// Position of this element as a fraction of the space it can travel in: the drag target's
	/// parent when constrained, otherwise the root element; with no such element the result is
	/// zero.
	/// </summary>
	public Vector2 NormalisedPosition
	{
		get
		{
			UIElement constraintElement = null;
			Vector2 result = Vector2.zero;

			if (constrainToDragParent)
			{
				if (DragTarget)
				{
					constraintElement = DragTarget.Parent;
				}
			}
			else
			{
				constraintElement = Root;
			}
			
			if (constraintElement)
			{
				Vector2 relativePosition = Vector2.zero;
				Vector2 constraintPosition = Vector2.zero;
				
				Size thisSize = RenderSize;
				Size parentSize = constraintElement.RenderSize;
				
				// Lower-left corner of this element, found by removing the pivot's share of its
				// size from its world position.
				relativePosition.x = transform.position.x - RenderTransform.pivot.x * thisSize.width;
				relativePosition.y = transform.position.y - RenderTransform.pivot.y * thisSize.height;
				
				// Shrinks the parent size to the travel range; for example, a 300 wide parent and
				// a 100 wide element leave 200.
				parentSize.width -= thisSize.width;
				parentSize.height -= thisSize.height;
				
				constraintPosition.x = constraintElement.transform.position.x - thisSize.width/2 - constraintElement.RenderTransform.pivot.x * parentSize.width;
				constraintPosition.y = constraintElement.transform.position.y - thisSize.height/2 - constraintElement.RenderTransform.pivot.y * parentSize.height;

				// A zero or negative range, where the element is as large as its area or larger,
				// leaves that component at 0 instead of dividing by it.
				if (parentSize.width > 0)
				{
					result.x = (relativePosition.x - constraintPosition.x)/parentSize.width;
				}
				if (parentSize.height > 0)
				{
					// Y is inverted, so the fraction grows as the element moves down.
					result.y = 1 - (relativePosition.y - constraintPosition.y)/parentSize.height;
				}
			}

			return result;
		}

		// Recomputes the current fraction exactly as the getter does, then moves the target by the
		// difference from the requested value.
		set
		{
			UIElement constraintElement = null;
			Vector2 result = Vector2.zero;
			
			if (constrainToDragParent)
			{
				if (DragTarget)
				{
					constraintElement = DragTarget.Parent;
				}
			}
			else
			{
				constraintElement = Root;
			}
			
			if (constraintElement)
			{
				Vector2 relativePosition = Vector2.zero;
				Vector2 constraintPosition = Vector2.zero;
				
				Size thisSize = RenderSize;
				Size parentSize = constraintElement.RenderSize;
				
				relativePosition.x = transform.position.x - RenderTransform.pivot.x * thisSize.width;
				relativePosition.y = transform.position.y - RenderTransform.pivot.y * thisSize.height;
				
				parentSize.width -= thisSize.width;
				parentSize.height -= thisSize.height;
				
				constraintPosition.x = constraintElement.transform.position.x - thisSize.width/2 - constraintElement.RenderTransform.pivot.x * parentSize.width;
				constraintPosition.y = constraintElement.transform.position.y - thisSize.height/2 - constraintElement.RenderTransform.pivot.y * parentSize.height;
				
				if (parentSize.width > 0)
				{
					result.x = (relativePosition.x - constraintPosition.x)/parentSize.width;
				}
				if (parentSize.height > 0)
				{
					result.y = 1 - (relativePosition.y - constraintPosition.y)/parentSize.height;
				}
				
				// Worked case: with a 200 wide range, a current x of 0.25 and a requested 0.75,
				// the difference is -0.5, which scales to -100; subtracting that from Offset moves
				// the target 100 to the right.
				Vector2 calculatedPosition = new Vector2(result.x - value.x, result.y - value.y);
				
				calculatedPosition.x *= parentSize.width;
				calculatedPosition.y *= parentSize.height;
				
				DragTarget.Offset -= calculatedPosition;
			}
		}
	}
	#endregion

	/// <summary>
	/// Subscribes to ReleaseEaseType changes, so setting a new ease type through the property
	/// reconfigures releaseEaseValue at once.
	/// </summary>
	static UIDragControl()
	{
		new ZALVATIA.PropertyChangedSubscriber<UIDragControl>("ReleaseEaseType").Do(x => x.UpdateEaseType());
	}

	public override bool CanRaycastThrough()
	{
		return false;
	}

	protected override void Awake ()
	{
		base.Awake ();
		// Applies the serialized ease type, because serialization writes the field directly and
		// does not go through the property that raises the change notification.
		UpdateEaseType();
	}
	
	protected override void Update ()
	{
		base.Update();
		
		UIElement item = DragTarget;

		// The timer counts down to exactly 0 through Mathf.Max, so the ZIndex restore below runs
		// once, on the frame the animation ends.
		if (releaseTimer > 0)
		{
			releaseTimer = Mathf.Max(0, releaseTimer - Time.deltaTime);
			
			if (releaseTimer == 0)
			{
				item.ZIndex = oldZIndex;
			}
			
			// Eases on elapsed time; for example, a duration of 0.5 with 0.2 left gives an elapsed
			// 0.3 of 0.5.
			float easeValue = releaseEaseValue.Calculate(releaseDuration - releaseTimer, releaseDuration);

			// Vector2.Lerp clamps its factor to 0..1, so a curve that overshoots cannot move the
			// target past zero or past releaseOffset.
			item.Offset = Vector2.Lerp(releaseOffset, Vector2.zero, easeValue);
				
			// Marks the target and its children for re-rendering so the new Offset is drawn.
			item.InvalidateRecursive(UIElement.InvalidateFlags.Render, false);
		}
	}
	
	protected override void OnClick (Vector2 clickPosition)
	{
		base.OnClick (clickPosition);

		UIElement item = DragTarget;

		// Subtracting the current Offset makes the start point absorb any offset left from
		// earlier, so the target does not jump on the first OnDrag.
		dragStartPosition.x = clickPosition.x + transform.position.x - RenderTransform.pivot.x * RenderSize.width - item.Offset.x;
		dragStartPosition.y = clickPosition.y - transform.position.y - RenderTransform.pivot.y * RenderSize.height - item.Offset.y;
		
		// Raises the target above siblings with lower ZIndex values for the duration of the drag.
		oldZIndex = item.ZIndex;
		item.ZIndex += dragZOffset;
		
		previousDragPosition = clickPosition;
		totalDragDistance = 0;
	}
	
	protected override void OnDrag (Vector2 dragPosition)
	{
		base.OnDrag (dragPosition);

		Vector2 dragDelta = dragPosition - previousDragPosition;
		previousDragPosition = dragPosition;
		totalDragDistance += dragDelta.magnitude;
		
		// Converts the pointer into the same space used for dragStartPosition in OnClick.
		dragPosition.x += transform.position.x - RenderTransform.pivot.x * RenderSize.width;
		dragPosition.y += -transform.position.y - RenderTransform.pivot.y * RenderSize.height;

		// The new absolute Offset for the target, because dragStartPosition already has the
		// click-time Offset removed.
		Vector2 calculatedDrag = dragPosition - dragStartPosition;
		
		// Axis lock: the unused axis is zeroed, so an X-only drag always writes 0 to Offset.y.
		switch(dragAxis)
		{
			case DragAxisType.X:
			{
				calculatedDrag.y = 0;
				break;
			}

			case DragAxisType.Y:
			{
				calculatedDrag.x = 0;
				break;
			}

			default:
			{
				break;
			}
		}
		
		UIElement item = DragTarget;
		
		// Keeps RenderOffset plus the new Offset between 0 and the parent's size minus the
		// target's size; for example, a RenderOffset.x of 10 with a drag of -30 gives -20, so 20
		// is added back and the left edge rests at 0.
		if (constrainToDragParent)
		{
			UIElement parentElement = item.Parent;
			
			if (parentElement)
			{
				//If the drag area is outside of the parent element's bounds, then force it back inside the bounds of the element
				calculatedDrag.x -= Mathf.Min(0, item.RenderOffset.x + calculatedDrag.x);
				
				// The right edge is checked after the left: a 300 wide parent with a 50 wide
				// target at 240 and a drag of 30 overshoots by 20, so the drag drops to 10. When
				// the target is wider than the parent, this later check decides the result.
				calculatedDrag.x += Mathf.Min(0, parentElement.RenderSize.width - (item.RenderOffset.x + item.RenderSize.width + calculatedDrag.x));
				
				//If the drag area is outside of the parent element's bounds, then force it back inside the bounds of the element
				calculatedDrag.y -= Mathf.Min(0, item.RenderOffset.y + calculatedDrag.y);
				
				calculatedDrag.y += Mathf.Min(0, parentElement.RenderSize.height - (item.RenderOffset.y + item.RenderSize.height + calculatedDrag.y));
			}
		}
		
		// Walks from the target itself up through its parents and acts only on the first
		// UIScrollViewer found, then stops.
		UIElement currentElement = item;
		
		while (currentElement != null)
		{
			UIScrollViewer scrollViewer = currentElement as UIScrollViewer;
			if (scrollViewer != null)
			{
				Vector2 scrollPosition = scrollViewer.ScrollPosition;
				
				//If one of the scrollviewer's is to be used with dragging, then check any drag/elastic parameters and add some dragging pressure to this object
				float dragPushDistance = UIUtility.AdjustForDefinition(scrollViewer.DragPushDistance);
				float dragPushSpeed = UIUtility.AdjustForDefinition(scrollViewer.DragPushSpeed);

				// Push strength grows with the square of how deep the target's edge sits in a band
				// of width dragPushDistance along a viewer edge, capped at a full band; for
				// example, 10 deep in a 40 band gives 0.25 squared, so 0.0625 of dragPushSpeed per
				// second.
				Vector2 appliedAcceleration = Vector2.zero;

				//Check drag area against left edge of the scrollviewer inner area
				if (item.RenderOffset.x + calculatedDrag.x < -scrollPosition.x + dragPushDistance)
				{
					float distance = Mathf.Abs((-scrollPosition.x + dragPushDistance) - (item.RenderOffset.x + calculatedDrag.x));
					float min = Mathf.Min(distance, dragPushDistance) / dragPushDistance;
					
					appliedAcceleration.x = (Time.deltaTime * min * min) * dragPushSpeed;
				}
				//Check drag area against right edge of the scrollviewer inner area
				if (item.RenderOffset.x + item.RenderSize.width + calculatedDrag.x > -scrollPosition.x + currentElement.RenderSize.width - dragPushDistance)
				{
					float distance = Mathf.Abs((-scrollPosition.x + currentElement.RenderSize.width - dragPushDistance) - (item.RenderOffset.x + item.RenderSize.width + calculatedDrag.x));
					float min = Mathf.Min(distance, dragPushDistance) / dragPushDistance;
					
					// The push is assigned rather than added, so when the target reaches into both
					// bands the right-edge push replaces the left one; the vertical checks below
					// work the same way.
					appliedAcceleration.x = -(Time.deltaTime * min * min) * dragPushSpeed;
				}
				//Check drag area against top edge of the scrollviewer inner area
				if (item.RenderOffset.y + calculatedDrag.y < -scrollPosition.y + dragPushDistance)
				{
					float distance = Mathf.Abs((-scrollPosition.y + dragPushDistance) - (item.RenderOffset.y + calculatedDrag.y));
					float min = Mathf.Min(distance, dragPushDistance) / dragPushDistance;
					
					appliedAcceleration.y = (Time.deltaTime * min * min) * dragPushSpeed;
				}
				//Check drag area against bottom edge of the scrollviewer inner area
				if (item.RenderOffset.y + item.RenderSize.height + calculatedDrag.y > -scrollPosition.y + currentElement.RenderSize.height - dragPushDistance)
				{
					float distance = Mathf.Abs((-scrollPosition.y + currentElement.RenderSize.height - dragPushDistance) - (item.RenderOffset.y + item.RenderSize.height + calculatedDrag.y));
					float min = Mathf.Min(distance, dragPushDistance) / dragPushDistance;
					
					appliedAcceleration.y = -(Time.deltaTime * min * min) * dragPushSpeed;
				}
				
				// Scroll positions run from 0 down to minus the extent beyond the viewport, and
				// the push is trimmed to stay in that range; for example, at -10 a push of +15 is
				// cut to +10.
				if (scrollPosition.x + appliedAcceleration.x > 0)
				{
					appliedAcceleration.x -= (scrollPosition.x + appliedAcceleration.x);
				}
				else if (scrollPosition.x + appliedAcceleration.x < -(scrollViewer.ExtentSize.width - scrollViewer.ViewportSize.width))
				{
					appliedAcceleration.x -= scrollPosition.x + appliedAcceleration.x + (scrollViewer.ExtentSize.width - scrollViewer.ViewportSize.width);
				}
				
				if (scrollPosition.y + appliedAcceleration.y > 0)
				{
					appliedAcceleration.y -= (scrollPosition.y + appliedAcceleration.y);
				}
				else if (scrollPosition.y + appliedAcceleration.y < -(scrollViewer.ExtentSize.height - scrollViewer.ViewportSize.height))
				{
					appliedAcceleration.y -= scrollPosition.y + appliedAcceleration.y + (scrollViewer.ExtentSize.height - scrollViewer.ViewportSize.height);
				}
				
				scrollPosition += appliedAcceleration;
				
				// Adds the applied scroll to the drag reference, so from the next OnDrag on the
				// computed Offset is smaller by the same amount.
				dragStartPosition += appliedAcceleration;
				
				scrollViewer.SetTargetPosition(new Vector3(scrollPosition.x, scrollPosition.y, 0), true);
				
				break;
			}
			
			currentElement = currentElement.Parent;
		}
		
		// Offset is written after the scroll push, which did not change calculatedDrag for this
		// call.
		item.Offset = calculatedDrag;
		
		item.InvalidateRecursive(UIElement.InvalidateFlags.Render, false);
	}
	
	/// <summary>
	/// Releasing starts the return animation from wherever the target now sits; when releaseReset
	/// is false, the target stays where it was dropped.
	/// </summary>
	protected override void OnRelease (Vector2 releasePosition)
	{
		base.OnRelease (releasePosition);

		if (releaseReset)
		{
			releaseOffset = DragTarget.Offset;
			releaseTimer = releaseDuration;
		}
	}
	
	/// <summary>
	/// Leaving the control starts the same return animation as a release.
	/// </summary>
	protected override void OnLeave (Vector2 releasePosition)
	{
		base.OnLeave (releasePosition);

		if (releaseReset)
		{
			releaseOffset = DragTarget.Offset;
			releaseTimer = releaseDuration;
		}
	}

	private void UpdateEaseType()
	{
		releaseEaseValue.SetType(releaseEaseType);
	}
}
