/*
 * Panel that places each child at its own offset from the left or top, or from the right or bottom
 * edge, at the child's desired size.
 */
using UnityEngine;

public sealed class UICanvas : UIPanel
{
	protected override Size MeasureOverride(Size constraint)
	{
		Size size = new Size(float.PositiveInfinity, float.PositiveInfinity);
		foreach( UIElement child in children )
		{
				if( child == null ) 
						continue;
			child.Measure( size );
		}
		
		// Children are measured without limit, but the canvas returns new Size() whatever they
		// need.
		return new Size();
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		foreach( UIElement child in children )
		{
				if( child == null ) 
						continue;
			float x;
			float y;
			
			if(child.HorizontalOffset == UIElement.HorizontalOffsetType.Left)
				x = child.OffsetX;
			else
				x = arrangeSize.width - child.DesiredSize.width - UIUtility.AdjustForDefinition(child.OffsetX);
			
			if(child.VerticalOffset == UIElement.VerticalOffsetType.Top)
				y = child.OffsetY;
			else
				y = arrangeSize.height - child.DesiredSize.height - UIUtility.AdjustForDefinition(child.OffsetY);
			
			child.Arrange( new Rect(x, y, child.DesiredSize.width, child.DesiredSize.height) );
		}
		
		return arrangeSize;
	}
}
