using UnityEngine;

// Base of the interactive UI elements (buttons, scroll viewers, drag controls): holds a single
// child element like UIDecorator, takes the pointer events UIRoot sends (OnClick, OnDrag,
// OnRelease, OnLeave) and keeps the pressed state they imply.
public class UIControl : UIElement
{
	public enum StateType
	{
		Normal,
		Pressed
	}

	[SerializeField]
	protected bool clipContents = false;

	protected UIElement child = null;
	private StateType state = StateType.Normal;

	public UIElement Child
	{
		get { return child; }
	}

	public StateType State
	{
		get { return state; }
		protected set
		{
			if (state != value)
			{
				state = value;
				NotifyPropertyChanged("State");
			}
		}
	}

	public override bool ClipContents
	{
		get { return clipContents; }
		set
		{
			if (clipContents != value)
			{
				clipContents = value;
				Invalidate(InvalidateFlags.RenderRecursive);
			}
		}
	}

	public virtual bool CanRaycastThrough()
	{
		return true;
	}

	protected override void OnDisable()
	{
		State = StateType.Normal;
		base.OnDisable();
	}

	protected virtual void OnClick(Vector2 clickPosition)
	{
		State = StateType.Pressed;
	}

	protected virtual void OnDrag(Vector2 dragPosition)
	{
	}

	protected virtual void OnRelease(Vector2 releasePosition)
	{
		State = StateType.Normal;
	}

	protected virtual void OnLeave(Vector2 releasePosition)
	{
		State = StateType.Normal;
	}

	public override void AddChild(UIElement childToAdd)
	{
		if (childToAdd != null)
		{
			if (child != null && child != childToAdd)
			{
				Destroy(child.gameObject);
			}
			childToAdd.transform.parent = transform;
			child = childToAdd;
			child.Invalidate(InvalidateFlags.Measure);
		}
		base.AddChild(childToAdd);
	}

	public override void RemoveChild(UIElement childToRemove)
	{
		if (childToRemove != null && child == childToRemove)
		{
			child = null;
			Invalidate(InvalidateFlags.Measure);
		}
		base.RemoveChild(childToRemove);
	}

	public override void DestroyChild(UIElement childToDestroy)
	{
		if (childToDestroy != null && child == childToDestroy)
		{
			child = null;
			Invalidate(InvalidateFlags.Measure);
		}
		base.DestroyChild(childToDestroy);
	}

	public override void RefreshParentChildRelationships()
	{
		base.RefreshParentChildRelationships();
		UIElement firstElement = null;
		for (int i = 0; i < transform.childCount; ++i)
		{
			UIElement element = transform.GetChild(i).GetComponent<UIElement>();
			if (element != null && element.gameObject.activeSelf)
			{
				if (element == child)
				{
					return;
				}
				if (firstElement == null)
				{
					firstElement = element;
				}
			}
		}
		child = firstElement;
	}

	protected override bool HasChild(UIElement element)
	{
		return child == element;
	}

	protected override Size MeasureOverride(Size constraint)
	{
		if (child != null)
		{
			child.Measure(constraint);
			return child.DesiredSize;
		}
		return new Size();
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		if (child != null)
		{
			child.Arrange(new Rect(0, 0, arrangeSize.width, arrangeSize.height));
		}
		return arrangeSize;
	}

	protected override void RenderOverride()
	{
		UpdateCollider();
		if (clipContents)
		{
			UIManager.Instance.ClippingStack.Push(UIClipper.MergeClipAreas(UIManager.Instance.GetClipPolygon(), UIClipper.CalculateWorldSpaceClipRect(this, true)));
		}
		if (child != null)
		{
			child.Render(false);
		}
		if (clipContents)
		{
			UIManager.Instance.ClippingStack.Pop();
		}
	}

	// The pointer reaches a control through a raycast against its collider, so the collider
	// follows the arranged size and pivot of the control.
	private void UpdateCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null)
		{
			box = gameObject.AddComponent<BoxCollider>();
		}
		box.size = new Vector3(_renderSize.width, _renderSize.height, 1.0f);
		box.center = new Vector3(_renderSize.width * (0.5f - renderTransform.pivot.x), -_renderSize.height * (0.5f - renderTransform.pivot.y), 0.0f);
		box.enabled = GetIsVisibleInHierarchy();
	}
}
