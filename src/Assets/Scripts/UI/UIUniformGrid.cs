using UnityEngine;
using ZALVATIA;

public sealed class UIUniformGrid : UIPanel {
	[SerializeField]
	protected int rows;
	[SerializeField]
	protected int columns;
	[SerializeField]
	protected int firstColumn;
	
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
		Size availableSize = new Size(constraint.width / this.columns, constraint.height / this.rows);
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
		return new Size(width * this.columns, height * this.rows);
	}
	
	protected override Size ArrangeOverride(Size arrangeSize) {
		Rect finalRect = new Rect(0f, 0f, arrangeSize.width / this.columns, arrangeSize.height / this.rows);
		float dx = finalRect.width;
		float max = arrangeSize.width - 1f;
		finalRect.x += finalRect.width * this.FirstColumn;
		
		foreach(UIElement child in this.children)
		{
			child.Arrange(finalRect);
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
				count = 1;
			}
			if((this.rows == 0))
			{
				if((this.columns > 0))
				{
					this.rows = (((count + this.FirstColumn) + (this.columns - 1)) / this.columns);
				}
				else
				{
					this.rows = (int)Mathf.Sqrt((float)count);
					if((this.rows * this.rows) < count)
					{
						this.rows++;
					}
					this.columns = this.rows;
				}
			}
			else if((this.columns == 0))
			{
				this.columns = ((count + (this.rows - 1)) / this.rows);
			}
		}
	}
}
