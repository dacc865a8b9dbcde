/*
 * Shows a "!" badge element while something is pending. When given a scroll viewer and an element
 * to track, it also moves the badge horizontally to sit at the tracked element's right edge,
 * clamped inside the viewer with a border marker shown on the clamped side. Update is meant to be
 * called repeatedly with the current pending state, and visibility changes only when that state
 * flips.
 */
using UnityEngine;

public sealed class NotificationIcon 
{
	public NotificationIcon(UIElement uiElement, UIScrollViewer uiScrollViewer = null, UIElement uiElementToTrack = null)
	{
		lastGoodHasPending	= false;

		this.uiElement = uiElement;
		this.uiScrollViewer = uiScrollViewer;

		this.uiElementToTrack = uiElementToTrack;
		
		uiElementLeft = Helper.FindInChildren<UIElement>(this.uiElement, "Border: Left");
		uiElementRight = Helper.FindInChildren<UIElement>(this.uiElement, "Border: Right");

		uiTextBlock = Helper.FindInChildren<UITextBlock>(this.uiElement	, "TextBlock");

		this.uiElement.gameObject.SetActive(false);
	}

	public void SetUseParentMargin(bool use)
	{
		useParentMargin = use;
	}
	
	public void Update(bool hasPending)
	{
		if (lastGoodHasPending != hasPending)
		{
			if (hasPending)
			{
				uiTextBlock.Text = "!";
				
				this.uiElement.gameObject.SetActive(true);
			}
			else
			{
				this.uiElement.gameObject.SetActive(false);
			}
			
			lastGoodHasPending = hasPending;
		}

		// While nothing is pending the badge is hidden, so positioning is skipped.
		if (!lastGoodHasPending)
		{
			return;
		}
		
		if (uiScrollViewer != null && uiElementToTrack != null)
		{
			float width = this.uiElement.FinalRect.width;

			Rect uiRect = uiElementToTrack.FinalRect;

			if (useParentMargin)
			{
				// Shifts the tracked rect right by its parent's left margin when
				// SetUseParentMargin(true) has been called.
				uiRect = Helper.OffsetRect(uiRect, uiElementToTrack.Parent.Margin.left, 0f);
			}

			// Example: tracked xMax 300, badge width 20 and scroll 100 give x = 180. A negative x
			// is clamped to half the left border's width, and an x past the viewer width minus the
			// badge width is clamped just inside the right edge.
			float x = uiRect.xMax - width;
			float scrollPos = this.uiScrollViewer.ScrollPosition.x;
			
			x -= scrollPos;

			if (x < 0.0f)
			{
				x = 0.0f + (uiElementLeft.FinalRect.width * 0.5f);

				uiElementLeft.gameObject.SetActive(true);
				uiElementRight.gameObject.SetActive(false);
			}
			else if (x > uiScrollViewer.FinalRect.width - width)
			{
				x = uiScrollViewer.FinalRect.width - width - (uiElementRight.FinalRect.width * 0.5f);

				uiElementLeft.gameObject.SetActive(false);
				uiElementRight.gameObject.SetActive(true);
			}
			else
			{
				uiElementLeft.gameObject.SetActive(false);
				uiElementRight.gameObject.SetActive(false);
			}

			this.uiElement.OffsetX = x;
		}
	}

	private	bool						lastGoodHasPending					= false;
	private	UIElement					uiElement							= null;
	private	UIElement					uiElementLeft						= null;
	private	UIElement					uiElementRight						= null;
	private	UITextBlock					uiTextBlock							= null;
	private	UIScrollViewer				uiScrollViewer						= null;
	private	UIElement					uiElementToTrack					= null;
	private	bool						useParentMargin						= false;
}
