// How a grid row height or column width is given: sized to content (Auto), a fixed length
// (Pixel) or a weighted share of the space left over (Star).
public enum UIGridUnitType
{
	Auto,
	Pixel,
	Star
}
