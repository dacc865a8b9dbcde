using System;

// A row definition of a UIGrid: its height and the limits the height is kept within.
[Serializable]
public sealed class UIGridRow
{
	public UIGridLength height = new UIGridLength(1.0f, UIGridUnitType.Star);
	public float minHeight = 0.0f;
	public float maxHeight = float.PositiveInfinity;

	public UIGridLength Height
	{
		get { return height; }
		set { height = value; }
	}

	public float MinHeight
	{
		get { return minHeight; }
		set { minHeight = value; }
	}

	public float MaxHeight
	{
		get { return maxHeight; }
		set { maxHeight = value; }
	}
}
