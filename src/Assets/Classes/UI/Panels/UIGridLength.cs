using System;

// The length of a grid row or column: a value and the unit it is given in.
[Serializable]
public struct UIGridLength
{
	public float value;
	public UIGridUnitType gridUnitType;

	public UIGridLength(float value)
		: this(value, UIGridUnitType.Pixel)
	{
	}

	public UIGridLength(float value, UIGridUnitType type)
	{
		this.value = value;
		this.gridUnitType = type;
	}

	public float Value
	{
		get { return value; }
	}

	public UIGridUnitType GridUnitType
	{
		get { return gridUnitType; }
	}

	public bool IsAuto
	{
		get { return gridUnitType == UIGridUnitType.Auto; }
	}

	public bool IsAbsolute
	{
		get { return gridUnitType == UIGridUnitType.Pixel; }
	}

	public bool IsStar
	{
		get { return gridUnitType == UIGridUnitType.Star; }
	}
}
