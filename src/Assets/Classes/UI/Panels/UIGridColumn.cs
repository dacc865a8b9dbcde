using System;

// A column definition of a UIGrid: its width and the limits the width is kept within.
[Serializable]
public sealed class UIGridColumn
{
	public UIGridLength width = new UIGridLength(1.0f, UIGridUnitType.Star);
	public float minWidth = 0.0f;
	public float maxWidth = float.PositiveInfinity;

	public UIGridLength Width
	{
		get { return width; }
		set { width = value; }
	}

	public float MinWidth
	{
		get { return minWidth; }
		set { minWidth = value; }
	}

	public float MaxWidth
	{
		get { return maxWidth; }
		set { maxWidth = value; }
	}
}
