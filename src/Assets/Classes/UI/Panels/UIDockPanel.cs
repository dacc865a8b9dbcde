using System.Linq;
using UnityEngine;

/// <summary>
/// This class inherits from UIPanel and arranges its children by 'docking' them to either the left, right, top or bottom edge of the panel.
/// </summary>
public sealed class UIDockPanel : UIPanel
{
	public enum DockType
	{
		Left,
		Top,
		Right,
		Bottom
	}

	[SerializeField]
	protected bool lastChildFill = true;

	#region Properties
	/// <summary>
	/// Whether or not the last child of this panel stretches to fill the rest of the space.
	/// </summary>
	public bool LastChildFill
	{
		get
		{
			return lastChildFill;
		}

		set
		{
			if (lastChildFill != value)
			{
				lastChildFill = value;
				NotifyPropertyChanged("LastChildFill");
			}
		}
	}
	#endregion

	static UIDockPanel()
	{
		// Only placement depends on LastChildFill, so only arrange is invalidated.
		new ZALVATIA.PropertyChangedSubscriber<UIDockPanel>("LastChildFill").Do(x => x.Invalidate(InvalidateFlags.Arrange));
	}

	protected override void Awake()
	{
		base.Awake();
	}

	#region Layout system
	/// <summary>
	/// Measures the child elements and outputs the results.
	/// </summary>
	/// <param name="constraintSize">Constraint size.</param>
	protected override Size MeasureOverride(Size constraintSize)
	{
		float maxWidth = 0;
		float maxHeight = 0;
		float combinedWidth = 0;
		float combinedHeight = 0;

		// Each child is measured against the space earlier children left: Left/Right children use
		// up width, Top/Bottom use up height. Example: with a 300x200 constraint and a 100x50 Left
		// child, the next child gets 200x200.
		for (int i = 0; i < children.Count; ++i)
		{
			var child = children[i];

			if (child == null)
				continue;

			//Estimate the child size using the remaining available space. Ensure the width and height constraints are above 0.
			Size childConstraintSize = new Size(Mathf.Max(0, constraintSize.width - combinedWidth), Mathf.Max(0, constraintSize.height - combinedHeight));
			
			//Perform the child measure and fetch the result.
			child.Measure(childConstraintSize);
			Size childSize = child.DesiredSize;

			switch (child.Dock)
			{
				//Align an element to the left.
				case DockType.Left:
				case DockType.Right:
				{
					//Accumulate the max height of all the children, that will ultimately form this panel's final height.
					maxHeight = Mathf.Max(maxHeight, combinedHeight + childSize.height);
					
					//Combine the widths of all the children, this will be used to calculate the available space for subsequent children.
					combinedWidth += childSize.width;
					break;
				}

				//Align an element to the top.
				case DockType.Top:
				case DockType.Bottom:
				{
					//Accumulate the max width of all the children, that will ultimately form this panel's final width.
					maxWidth = Mathf.Max(maxWidth, combinedWidth + childSize.width);
					
					//Combine the heights of all the children, this will be used to calculate the available space for subsequent children.
					combinedHeight += childSize.height;
					break;
				}
			}
		}

		//Determine the final width of the panel using the accumulated width and the last child's width result
		maxWidth = Mathf.Max(maxWidth, combinedWidth);

		//Determine the final height of the panel using the accumulated height and the last child's height result
		maxHeight = Mathf.Max(maxHeight, combinedHeight);
		
		// Each dimension is the larger of the stacked total and the widest/tallest child at its
		// stacking depth.
		return new Size(maxWidth, maxHeight);
	}

	/// <summary>
	/// Arranges the child elements inside this UIPanel based on the docking type specified on each child.
	/// </summary>
	/// <param name="arrangeSize">Final size.</param>
	protected override Size ArrangeOverride(Size arrangeSize)
	{
		//Cache the number of children to arrange
		int childCount = children.Count;
		// With LastChildFill, the final index skips docking and takes the remaining rect. The
		// count includes null entries, so a null last entry leaves no child filling.
		int count = childCount - (lastChildFill ? 1 : 0);

		float totalLeftWidth = 0;
		float totalTopHeight = 0;
		float totalRightWidth = 0;
		float totalBottomHeight = 0;
		
		for (int i = 0; i < childCount; ++i)
		{
			var child = children[i];

			if (child == null)
				continue;

			//Cache the child desired size
			Size childDesiredSize = child.DesiredSize;

			//Calculate the available area using the sum of all arranged widths and heights, 
			//as well as the current arrange size (already stripped of padding and border size).
			Rect arrangeRect = new Rect
			(
				totalLeftWidth, 
				totalTopHeight,
				Mathf.Max(0.0f, arrangeSize.width - (totalLeftWidth + totalRightWidth)), 
				Mathf.Max(0.0f, arrangeSize.height - (totalTopHeight + totalBottomHeight))
			);

			// The rect is built from the totals before this child is added, so it starts where
			// earlier children stopped.
			if (i < count)
			{
				switch (child.Dock)
				{
					//Dock to the left edge of this panel.
					case DockType.Left:
					{
						totalLeftWidth += childDesiredSize.width;

						arrangeRect.width = childDesiredSize.width;
						break;
					}

					//Dock to the right edge of this panel.
					case DockType.Right:
					{
						totalRightWidth += childDesiredSize.width;

						// Right and Bottom children stack inward from the far edge, clamped to 0
						// on overflow. Example: width 300 and two 50-wide Right children give x
						// 250, then 200.
						arrangeRect.x = Mathf.Max(0.0f, arrangeSize.width - totalRightWidth);

						arrangeRect.width = childDesiredSize.width;
						break;
					}

					//Dock to the top edge of this panel.
					case DockType.Top:
					{
						totalTopHeight += childDesiredSize.height;

						arrangeRect.height = childDesiredSize.height;
						break;
					}

					//Dock to the bottom edge of this panel.
					case DockType.Bottom:
					{
						totalBottomHeight += childDesiredSize.height;

						arrangeRect.y = Mathf.Max(0.0f, arrangeSize.height - totalBottomHeight);

						arrangeRect.height = childDesiredSize.height;
						break;
					}
				}
			}

			//Arrange the child inside the available area.
			child.Arrange(arrangeRect);
		}

		return arrangeSize;
	}
	#endregion
}
