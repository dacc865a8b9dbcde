/*
 * Holds UIElement references for shared dialogs, strips, the fader and the tooltip. It is not
 * marked Serializable.
 */
using UnityEngine;

/// <summary>
/// Loading UI Element stuff.
/// </summary>
public sealed class UIElementContainer
{
	public UIElement uiElement_commonDialog;
    public UIElement uiElement_waitDialog;
    public UIElement uiElement_topStrip;
    public UIElement uiElement_bottomStrip;
    public UIElement uiElement_faderImage;
	public UIElement uiElement_tutorialDialog;
	public UIElement uiElement_toolTipDialog;
}
