using UnityEngine;

/// <summary>
/// A decorator base class that applies a border to a container UI element.
/// </summary>
public class UIDecorator : UIElement
{
	[SerializeField]
	protected RectOffset border = new RectOffset();

	[SerializeField]
	protected RectOffset padding = new RectOffset();

	[SerializeField]
	protected bool clipContents = false;

	[SerializeField]
	protected bool clipToInside = true;

	protected UIElement child = null;

	#region Properties
	/// <summary>
	/// The child UIElement of this decorator.
	/// </summary>
	public UIElement Child
	{
		get
		{
			return child;
		}
	}

	/// <summary>
	/// The border.
	/// </summary>
	public RectOffset Border
	{
		get
		{
			return border;
		}

		set
		{
			// RectOffset is a reference type, so change is detected field by field. A new instance
			// with equal values is ignored and the old one kept; otherwise the new instance is
			// stored, not copied.
			if (border.left != value.left || border.right != value.right || border.top != value.top || border.bottom != value.bottom)
			{
				border = value;
				NotifyPropertyChanged("Border");
			}
		}
	}

	/// <summary>
	/// The padding.
	/// </summary>
	public RectOffset Padding
	{
		get
		{
			return padding;
		}

		set
		{
			if (padding.left != value.left || padding.right != value.right || padding.top != value.top || padding.bottom != value.bottom)
			{
				padding = value;
				NotifyPropertyChanged("Padding");
			}
		}
	}

	/// <summary>
	/// Whether to clip contents to fit inside this element.
	/// </summary>
	public override bool ClipContents
	{
		get
		{
			return clipContents;
		}

		set
		{
			if (clipContents != value)
			{
				clipContents = value;
				NotifyPropertyChanged("ClipContents");
			}
		}
	}

	/// <summary>
	/// Whether to clip contents to fit inside this element's border and padding. This is only relevant if ClipContents is true.
	/// </summary>
	public bool ClipToInside
	{
		get
		{
			return clipToInside;
		}
		
		set
		{
			if (clipToInside != value)
			{
				clipToInside = value;
				NotifyPropertyChanged("ClipToInside");
			}
		}
	}
	#endregion

	static UIDecorator()
	{
		// Border and padding change the inner area, so both layout and rendering are invalidated.
		new ZALVATIA.PropertyChangedSubscriber<UIDecorator>("Border").Do(x => x.Invalidate(InvalidateFlags.Render | InvalidateFlags.Arrange));
		new ZALVATIA.PropertyChangedSubscriber<UIDecorator>("Padding").Do(x => x.Invalidate(InvalidateFlags.Render | InvalidateFlags.Arrange));
		new ZALVATIA.PropertyChangedSubscriber<UIDecorator>("ClipContents").Do(x => x.OnClipContents());
		new ZALVATIA.PropertyChangedSubscriber<UIDecorator>("ClipToInside").Do(x => x.OnClipContents());
	}

	protected override void Awake()
	{
		base.Awake();
	}

	private void OnClipContents()
	{
		// Recursive because clipping affects how every descendant renders.
		Invalidate(InvalidateFlags.RenderRecursive);
	}

	#region Parenting
	/// <summary>
	/// Adds a child UI element. Also destroys any existing child element.
	/// </summary>
	/// <param name="childToAdd">Child to add.</param>
	public override void AddChild(UIElement childToAdd)
	{
		// Holds at most one child: any previous child is destroyed before the new one replaces it.
		// Null skips straight to the base call.
		if (childToAdd != null)
		{
			if (child != null)
			{
				Destroy(child);
			}
			
			childToAdd.transform.parent = transform;
			child = childToAdd;
			
			child.Invalidate(InvalidateFlags.Measure);
		}

		base.AddChild (childToAdd);
	}
	
	/// <summary>
	/// Removes the specified UI element but does not destroy it.
	/// </summary>
	/// <param name="childToRemove">Child to remove.</param>
	public override void RemoveChild(UIElement childToRemove)
	{
		if (childToRemove != null)
		{
			// Clears the slot only for the tracked child; any other element still triggers a
			// remeasure and goes on to the base.
			if (child == childToRemove)
			{
				child = null;
			}

			Invalidate(InvalidateFlags.Measure);
		}
		
		base.RemoveChild(childToRemove);
	}
	
	/// <summary>
	/// Removes the specified UI element and destroys it.
	/// </summary>
	/// <param name="childToDestroy">Child to destroy.</param>
	public override void DestroyChild(UIElement childToDestroy)
	{
		if (childToDestroy != null)
		{
			if (child == childToDestroy)
			{
				child = null;
			}

			Invalidate(InvalidateFlags.Measure);
		}

		base.DestroyChild(childToDestroy);
	}
	
	/// <summary>
	/// Refreshes all parent. UIElement child relationships and (re)creates any cached parent/child information that may be needed for these functions to work.
	/// </summary>
	public override void RefreshParentChildRelationships()
	{
		base.RefreshParentChildRelationships();

		bool childFound = false;
		UIElement firstElement = null;

		// Keeps the current child if it is still an active direct UIElement child. Otherwise the
		// first active one takes its place, or null when there is none.
		for (int i = 0; i < transform.childCount; ++i)
		{
			var child = transform.GetChild(i).GetComponent<UIElement>();

			if (child != null && child.gameObject.activeSelf)
			{
				if (firstElement == null)
				{
					firstElement = child;
				}

				// The local child shadows the field, hence this.child.
				if (this.child == child)
				{
					childFound = true;
					break;
				}
			}
		}

		if (!childFound)
		{
			this.child = firstElement;
		}
	}
	
	/// <summary>
	/// Determines whether this instance has the child relationship with the specified element.
	/// </summary>
	/// <returns><c>true</c> if this instance has child the specified element; otherwise, <c>false</c>.</returns>
	/// <param name="element">Element to check for parent/child relationship.</param>
	protected override bool HasChild(UIElement element)
	{
		if (child == element)
			return true;
		
		return false;
	}
	#endregion

	#region Layout system
	/// <summary>
	/// Measures the child element and outputs the results.
	/// </summary>
	/// <param name="constraintSize">Constraint size.</param>
	protected override Size MeasureOverride(Size constraintSize)
	{
		//Measure the child element
		if (child != null)
		{
			// The decorator's desired size is the child's, unchanged; with no child it is an empty
			// Size.
			child.Measure(constraintSize);

			return child.DesiredSize;
		}

		return new Size();
	}

	/// <summary>
	/// Arranges the child element inside the decorator.
	/// </summary>
	/// <param name="arrangeSize">Final size.</param>
	protected override Size ArrangeOverride(Size arrangeSize)
	{
		if (child != null)
		{
			// The child fills the whole arrange rect from the origin.
			child.Arrange(new Rect(0, 0, arrangeSize.width, arrangeSize.height));
		}

		return arrangeSize;
	}
	#endregion

	#region Rendering
	protected override void RenderOverride()
	{
		if (clipContents)
		{
			if (clipToInside)
			{
				// Clipping is inset by border plus padding, scaled by AdjustForDefinition, so
				// content stays inside them.
				_clipBorder.left = UIUtility.AdjustForDefinition(border.left + padding.left);
				_clipBorder.right = UIUtility.AdjustForDefinition(border.right + padding.right);
				_clipBorder.top = UIUtility.AdjustForDefinition(border.top + padding.top);
				_clipBorder.bottom = UIUtility.AdjustForDefinition(border.bottom + padding.bottom);
			}
			else
			{
				_clipBorder.left = 0;
				_clipBorder.right = 0;
				_clipBorder.top = 0;
				_clipBorder.bottom = 0;
			}

			// The child renders against the merge of the current clip and this element's rect; the
			// matching Pop follows the render.
			var clippingStackUpdate = UIClipper.MergeClipAreas(UIManager.Instance.GetClipPolygon(), UIClipper.CalculateWorldSpaceClipRect(this, true));
			UIManager.Instance.ClippingStack.Push(clippingStackUpdate);
		}

		if (child != null)
		{
			child.Render(false);
		}

		// Pairs with the Push above. Both test clipContents, so the stack stays balanced only if
		// it is unchanged during the child render.
		if (clipContents)
		{
			UIManager.Instance.ClippingStack.Pop();
		}
	}
	#endregion
}
