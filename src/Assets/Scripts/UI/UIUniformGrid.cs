/*
 * Lays out children in equal-sized grid cells. The Rows, Columns and FirstColumn setters raise
 * property-change notifications, and the static constructor ties each one to a measure
 * invalidation. MeasureOverride fills computedRows and computedColumns, and ArrangeOverride reuses
 * them, so arranging depends on an earlier measure. When Rows or Columns is zero, it is derived
 * from the number of non-collapsed children.
 */
using UnityEngine;
using ZALVATIA;

public sealed class UIUniformGrid : UIPanel {
	[SerializeField]
	protected int rows;
	[SerializeField]
	protected int columns;
	[SerializeField]
	protected int firstColumn;
	private int computedRows;
	private int computedColumns;
	
	public UIUniformGrid() {}
	
	static UIUniformGrid() {
		new ZALVATIA.PropertyChangedSubscriber<UIUniformGrid>("Rows").Do(x => { x.Invalidate(UIElement.InvalidateFlags.Measure); });
		new ZALVATIA.PropertyChangedSubscriber<UIUniformGrid>("Columns").Do(x => { x.Invalidate(UIElement.InvalidateFlags.Measure); });
		new ZALVATIA.PropertyChangedSubscriber<UIUniformGrid>("FirstColumn").Do(x => { x.Invalidate(UIElement.InvalidateFlags.Measure); });
	}
	
	public int Rows {
		get { return this.rows; }
		set {
			if((this.rows != value))
			{
				this.rows = value;
				this.NotifyPropertyChanged("Rows");
			}
		}
	}
	
	public int Columns {
		get { return this.columns; }
		set {
			if((this.columns != value))
			{
				this.columns = value;
				this.NotifyPropertyChanged("Columns");
			}
		}
	}
	
	public int FirstColumn {
		get { return this.firstColumn; }
		set {
			if((this.firstColumn != value))
			{
				this.firstColumn = value;
				this.NotifyPropertyChanged("FirstColumn");
			}
		}
	}
	
	protected override Size MeasureOverride(Size constraint) {
		this.UpdateComputedValues();
		// Each cell gets an equal share of the constraint. For example, 300x200 with 3 columns and
		// 2 rows gives 100x100 cells.
		Size availableSize = new Size(constraint.width / this.computedColumns, constraint.height / this.computedRows);
		float width = 0f;
		float height = 0f;
		
		for(int i = 0, count = this.children.Count; i < count; i++)
		{
			UIElement child = this.children[i];
			child.Measure(availableSize);
			Size childSize = child.DesiredSize;
			if(width < childSize.width)
			{
				width = childSize.width;
			}
			if(height < childSize.height)
			{
				height = childSize.height;
			}
		}
		// The desired size is the largest child times the cell counts, so every cell can hold the
		// largest child.
		return new Size(width * this.computedColumns, height * this.computedRows);
	}
	
	protected override Size ArrangeOverride(Size arrangeSize) {
		Rect finalRect = new Rect(0f, 0f, arrangeSize.width / this.computedColumns, arrangeSize.height / this.computedRows);
		float dx = finalRect.width;
		// The FirstColumn offset applies only to the first row. When x reaches the width minus
		// one, layout moves to the next row at x = 0.
		float max = arrangeSize.width - 1f;
		finalRect.x += finalRect.width * this.FirstColumn;
		
		foreach(UIElement child in this.children)
		{
			child.Arrange(finalRect);
			// Collapsed children are still arranged but take no cell.
			if(child.Visibility != UIElement.VisibilityType.Collapsed)
			{
				finalRect.x += dx;
				if(finalRect.x >= max)
				{
					finalRect.y += finalRect.height;
					finalRect.x = 0f;
				}
			}
		}
		return arrangeSize;
	}
	
	private void UpdateComputedValues() {
		this.computedRows = this.rows;
		this.computedColumns = this.columns;
		// Going through the property setter raises a notification, which invalidates measure
		// again.
		if(this.FirstColumn >= this.columns)
		{
			this.FirstColumn = 0;
		}
		if((this.rows == 0) || (this.columns == 0))
		{
			int count = 0;
			
			for(int i = 0, total = this.children.Count; i < total; i++)
			{
				UIElement child = this.children[i];
				if(child.Visibility != UIElement.VisibilityType.Collapsed)
				{
					count++;
				}
			}
			if((count == 0))
			{
				// The count is kept at least 1 so the divisions below never work on an empty grid.
				count = 1;
			}
			if((this.rows == 0))
			{
				if((this.columns > 0))
				{
					// Ceiling division that includes the skipped leading cells. For example, 7
					// children, FirstColumn 1 and 3 columns give (7+1+2)/3 = 3 rows.
					this.computedRows = (((count + this.FirstColumn) + (this.columns - 1)) / this.columns);
				}
				else
				{
					// Builds the smallest square that fits. For example, 5 children gives sqrt 2,
					// and since 4 < 5 the grid becomes 3x3.
					this.computedRows = (int)Mathf.Sqrt((float)count);
					if((this.computedRows * this.computedRows) < count)
					{
						this.computedRows++;
					}
					this.computedColumns = this.computedRows;
				}
			}
			else if((this.columns == 0))
			{
				// Ceiling division without FirstColumn. For example, 7 children in 3 rows gives
				// (7+2)/3 = 3 columns.
				this.computedColumns = ((count + (this.rows - 1)) / this.rows);
			}
		}
	}
}
