using UnityEngine;

// Stacks its children one after another, top to bottom (Vertical) or left to right
// (Horizontal). Each child gets its desired length along the stack and the panel's full
// breadth across it. Paginate marks a stack whose children are pages of a scroll viewer.
public sealed class UIStackPanel : UIPanel
{
	public enum OrientationType
	{
		Vertical,
		Horizontal
	}

	[SerializeField]
	private OrientationType orientation = OrientationType.Vertical;

	[SerializeField]
	private bool paginate = false;

	public OrientationType Orientation
	{
		get { return orientation; }
		set
		{
			if (orientation != value)
			{
				orientation = value;
				Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
			}
		}
	}

	public bool Paginate
	{
		get { return paginate; }
		set
		{
			if (paginate != value)
			{
				paginate = value;
				Invalidate(InvalidateFlags.Mesh);
			}
		}
	}

	protected override Size MeasureOverride(Size constraint)
	{
		bool horizontal = orientation == OrientationType.Horizontal;
		Size childConstraint = horizontal ? new Size(float.PositiveInfinity, constraint.height) : new Size(constraint.width, float.PositiveInfinity);
		Size size = new Size();
		foreach (UIElement element in children)
		{
			if (!IsLaidOut(element))
			{
				continue;
			}
			element.Measure(childConstraint);
			if (!element.ContributeToMeasure)
			{
				continue;
			}
			Size childSize = element.DesiredSize;
			if (horizontal)
			{
				size.width += childSize.width;
				size.height = Mathf.Max(size.height, childSize.height);
			}
			else
			{
				size.width = Mathf.Max(size.width, childSize.width);
				size.height += childSize.height;
			}
		}
		return size;
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		bool horizontal = orientation == OrientationType.Horizontal;
		float position = 0.0f;
		foreach (UIElement element in children)
		{
			if (!IsLaidOut(element))
			{
				continue;
			}
			Size childSize = element.DesiredSize;
			Rect rect;
			if (horizontal)
			{
				rect = new Rect(position, 0.0f, childSize.width, Mathf.Max(arrangeSize.height, childSize.height));
				position += childSize.width;
			}
			else
			{
				rect = new Rect(0.0f, position, Mathf.Max(arrangeSize.width, childSize.width), childSize.height);
				position += childSize.height;
			}
			element.Arrange(rect);
		}
		return arrangeSize;
	}
}
