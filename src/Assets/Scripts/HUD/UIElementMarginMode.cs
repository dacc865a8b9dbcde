// Names for UIElement's margin modes as the HUD scripts compare them.
public static class UIElementMarginMode
{
	public const UIElement.MarginModeType MarginInt = UIElement.MarginModeType.Integer;
	public const UIElement.MarginModeType MarginFloat = UIElement.MarginModeType.FloatingPoint;
}
