/*
 * Four widget controllers drive UI elements that already exist under a parent: a circular progress
 * fill, a vertical milestone bar, a tab bar and a close button. The progress circle and milestone
 * bar only store values and set a dirty flag when a setter is called. They write to the UI in
 * their Update methods, so Update must be called after Bind and after any setter before a change
 * shows. The tab bar and close button instead respond straight to button press, leave and release
 * events, which they attach after clearing the button's earlier handlers. The tab bar uses -1 as
 * its active tab ID when no tab is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/*
 * This file should contain self-contained logic for UI elements that exist in prefab constructs only.
 * They should bind their own UIElements.
*/

public sealed class XUIProgressCircle : UnityEngine.Object
{
	private UIElement uiParent;
	
	/// <summary>
	/// Filled by the attribute-driven binding of the "Circle" group in Bind; it stays null until
	/// Bind has run.
	/// </summary>
	[UIFieldAttribute("Circle", "Image: CircularBar")]
	private UIImage uiImageValue;
	
	private float rangeMin;
	private float rangeMax;
	/// <summary>
	/// Cached as rangeMax - rangeMin and recomputed only in SetRange; while it is zero, as it is
	/// before SetRange, Update draws nothing.
	/// </summary>
	private float range;

	private float value;
	private float valueMax;

	/// <summary>
	/// Starts true so the first Update after configuration paints, even if no setter changed
	/// anything.
	/// </summary>
	private bool needsToRepaint = true;

	public XUIProgressCircle()
	{

	}

	public void Bind(UIElement uiParent)
	{
		this.uiParent = uiParent;
		
		UIFieldAttribute.BindGroupElements("Circle", this.uiParent.gameObject, this);
	}

	public void SetActive(bool isActive)
	{
		this.uiImageValue.gameObject.SetActive(isActive);
	}

	public void SetVisibility(UIElement.VisibilityType visibility)
	{
		this.uiImageValue.Visibility = visibility;
	}

	/// <summary>
	/// The dirty flag is set only when a bound actually changes, so repeated calls with the same
	/// range cost nothing in Update.
	/// </summary>
	public void SetRange(float min, float max)
	{
		if (this.rangeMin != min || this.rangeMax != max)
		{
			this.rangeMin = min;
			this.rangeMax = max;
			this.range = this.rangeMax - this.rangeMin;
			this.needsToRepaint = true;
		}
	}

	public void SetValue(float value)
	{
		if (this.value != value)
		{
			this.value = value;
			this.needsToRepaint = true;
		}
	}

	/// <summary>
	/// Sets both values with a single dirty mark, so there is one repaint instead of two.
	/// </summary>
	public void SetValues(float value, float valueMax)
	{
		if (this.value != value || this.valueMax != valueMax)
		{
			this.value = value;
			this.valueMax = valueMax;
			this.needsToRepaint = true;
		}
	}

	public void SetValueMax(float valueMax)
	{
		if (this.valueMax != valueMax)
		{
			this.valueMax = valueMax;
			this.needsToRepaint = true;
		}
	}

	public void SetValueBarColour(Color color)
	{
		if (this.uiImageValue != null)
		{
			this.uiImageValue.TintColour = color;
		}
	}

	public Color GetValueBarColour()
	{
		if (this.uiImageValue != null)
		{
			return this.uiImageValue.TintColour;
		}
		return Color.white;
	}
	
	private void UpdateBar(float progressValue, UIImage uiImageProgressValue)
	{
		if (uiImageProgressValue != null)
		{
			// Maps the clamped value to a 0..1 fill fraction; with range 0..200 and value 50, (50
			// - 0) / 200 = 0.25.
			float a = (progressValue - this.rangeMin) / this.range;
			uiImageProgressValue.FillAmount = a;
		}		
	}
		
	public void Update()
	{
		if (!this.needsToRepaint) return;		
		this.needsToRepaint = false;
		
		// The dirty flag is already cleared at this point, so after an empty or inverted range a
		// later setter has to mark the widget dirty again before it redraws.
		if (this.range <= 0f) return;

		// valueMax caps the fill below rangeMax; with range 0..100, valueMax 80 and value 95,
		// maxRange is 80, valueAmount is 80 and the fill is 0.8.
		float maxRange = Mathf.Clamp(this.valueMax, this.rangeMin, this.rangeMax);
		float valueAmount = Mathf.Clamp(this.value, this.rangeMin, maxRange);
		this.UpdateBar(valueAmount, this.uiImageValue);
	}
}

public sealed class XUIMilestoneBar : UnityEngine.Object
{
	/// <summary>
	/// Measured in milestone index units; a value of 2 marks milestones 0, 1 and 2 as completed.
	/// </summary>
	private float currentValue = 0f;
	private UIGrid uiBarScaler;
	private UIBorder uiBarFiller;
	private List<MilestoneElement> uiElements = new List<MilestoneElement>();
	private bool needsToRepaint = true;

	private sealed class MilestoneElement
	{
		public GameObject goMilestone;
		public UIButton uiMilestoneButton;
		public GameObject goMilestoneSmoke;
		public GameObject goPassMask;
		public GameObject goBulletFX;
		public ZALVATIA.TimelineController uiTilelineBulletFX;
	}

	public void Bind(GameObject goParent)
	{
		this.uiBarScaler = Helper.FindInChildren<UIGrid>(goParent, "BarScaler");
		this.uiBarFiller = Helper.FindInChildren<UIBorder>(this.uiBarScaler, "Bar");

		// The search tries "Milestone 1", "Milestone 2" and so on and stops at the first missing
		// number, so a gap in the numbering hides every later milestone.
		int milestoneID = 1;
		GameObject goMilestone = null;
		do
		{
			goMilestone = Helper.FindInChildren(goParent, string.Format("Milestone {0}", milestoneID));

			if (goMilestone != null)
			{
				MilestoneElement milestone = new MilestoneElement();
				milestone.goMilestone = goMilestone;
				milestone.goPassMask = Helper.FindInChildren(goParent, string.Format("PassMark {0}", milestoneID));
				milestone.goMilestoneSmoke = Helper.FindInChildren(goParent, string.Format("Smoke {0}", milestoneID));
				milestone.uiMilestoneButton = Helper.FindInChildren<UIButton>(goParent, string.Format("Milestone Button {0}", milestoneID));

				if (milestone.uiMilestoneButton != null)
				{
					// The zero-based index stored here matches the list position and the index
					// that PlayBulletFX takes, so click handlers can map a button back to its
					// milestone.
					milestone.uiMilestoneButton.UserData = milestoneID - 1;
				}

				milestone.goBulletFX = Helper.FindInChildren(goParent, string.Format("Bullet FX {0}", milestoneID));
				
				if (milestone.goBulletFX != null)
				{
					milestone.uiTilelineBulletFX = Helper.FindInChildren<ZALVATIA.TimelineController>(milestone.goBulletFX, "Timeline Controller");
					// The effect starts hidden and is shown only by PlayBulletFX.
					milestone.goBulletFX.SetActive(false);
				}
				else
				{
					milestone.uiTilelineBulletFX = null;
				}

				this.uiElements.Add(milestone);
				milestoneID += 1;
			}
		}
		while (goMilestone != null);
	}

	/// <summary>
	/// ResetAllEvents runs before the handlers are attached, so calling this again replaces the
	/// handlers instead of adding more; release maps to onClick and press maps to onHold.
	/// </summary>
	public void SetMilestoneEventHandlers(Action<UIControl> onClick, Action<UIControl> onHold, Action<UIControl> onLeave)
	{
		foreach (var milestone in this.uiElements)
		{
			if (milestone.uiMilestoneButton != null)
			{
				milestone.uiMilestoneButton.ResetAllEvents();
				milestone.uiMilestoneButton.onReleaseEvent += onClick;
				milestone.uiMilestoneButton.onClickEvent += onHold;
				milestone.uiMilestoneButton.onLeaveEvent += onLeave;
			}
		}
	}

	public void ResetMilestoneEventHandlers()
	{
		foreach (var milestone in this.uiElements)
		{
			if (milestone.uiMilestoneButton != null)
			{
				milestone.uiMilestoneButton.ResetAllEvents();
			}
		}
	}

	public void SetValue(float value)
	{
		this.currentValue = value;
		this.needsToRepaint = true;
	}

	/// <summary>
	/// An out-of-range index is ignored. The timeline is rewound to 0 before the effect is
	/// activated, and nothing here hides the effect again.
	/// </summary>
	public void PlayBulletFX(int milestoneIndex)
	{
		if (milestoneIndex < 0 || milestoneIndex >= this.uiElements.Count)
			return;

		MilestoneElement milestone = this.uiElements[milestoneIndex];
		if (milestone.uiTilelineBulletFX != null && milestone.goBulletFX != null)
		{
			milestone.uiTilelineBulletFX.Time = 0f;
			milestone.goBulletFX.SetActive(true);
		}
	}
		
	public void Update()	
	{
		if (!this.needsToRepaint) return;		
		this.needsToRepaint = false;
		
		for (int i = 0; i < this.uiElements.Count; ++i)
		{
			MilestoneElement uiElement = this.uiElements[i];
			// Milestone i counts as completed once currentValue reaches i, so milestone 0 shows
			// for any non-negative value.
			bool isCompleted = this.currentValue >= i;

			if (uiElement.goMilestone != null)
			{
				uiElement.goMilestone.SetActive(isCompleted);
			}

			if (uiElement.goPassMask != null)
			{
				uiElement.goPassMask.SetActive(isCompleted);
			}				

			if (uiElement.goMilestoneSmoke != null)
			{
				uiElement.goMilestoneSmoke.SetActive(isCompleted);
			}
		}

		if (this.uiBarScaler != null)
		{
			// Fraction of the bar to fill; with 5 milestones and value 2, t = 2 / 4 = 0.5, and
			// values past the last milestone are clamped to 1.
			float t = Mathf.Clamp01(this.currentValue / (this.uiElements.Count - 1));
			
			UIGridRow rowBackground = new UIGridRow();
			// Two star rows split the grid height in proportion: with t = 0.25 the background row
			// gets 0.75 and the bar row 0.25, so the bar grows from the bottom row.
			rowBackground.Height = new UIGridLength(1f - t, UIGridUnitType.Star);
			
			UIGridRow rowBar = new UIGridRow();
			rowBar.Height = new UIGridLength(t, UIGridUnitType.Star);

			List<UIGridRow> rows = new List<UIGridRow>() {
				rowBackground,
				rowBar
			};
			
			uiBarScaler.RowDefinitions = rows;			

			if (this.uiBarFiller != null)
			{
				if (this.uiBarFiller.Type == UIBorder.BorderType.Material)
				{
					// If the material value cannot be set yet, the bar stays dirty and the next
					// Update tries again.
					if (!this.uiBarFiller.SetMaterialValue("_Value", t))
					{
						this.needsToRepaint = true;
					}
				}
			}
		}
	}
}
public sealed class XUITabBar : UnityEngine.Object
{	
	private Action<int> onClickDelegate = null;
	private List<TabButtonItem> tabButtons = new List<TabButtonItem>();
	/// <summary>
	/// -1 means that no tab is active; HighlightTab and SelectTab return early when given the ID
	/// that is already active.
	/// </summary>
	private int activeTabID = -1;	
	private readonly Color colourActiveBorder = new Color32((byte)194, (byte)194, (byte)194, (byte)255);
	private readonly Color colourActiveText = new Color32((byte)224, (byte)224, (byte)224, (byte)255);
	private readonly Color colourInactiveBorder = new Color32((byte)45, (byte)45, (byte)45, (byte)255);
	private readonly Color colourInactiveText = new Color32((byte)98, (byte)108, (byte)108, (byte)255);
	
    private sealed class TabButtonItem
    {
        public int tabID;
        public UIButton uiButton;
        public UIBorder uiBorder;
        public UIBorder uiBorderLine;
        public UITextBlock uiTextBlock;
    };
	
	public XUITabBar()
	{
	}
	
	public void SetEventHandler(Action<int> onClick)
	{
		this.onClickDelegate = onClick;
	}
	
	/// <summary>
	/// UserData carries the tab ID so the shared handlers can find the item. Release selects, press
	/// shows a temporary highlight, and leave restores the look.
	/// </summary>
	public void AddTabButton(UIButton uiButton, int tabID)
	{		
		uiButton.UserData = tabID;
		
        uiButton.ResetAllEvents();
        uiButton.onReleaseEvent += OnClickButton;
        uiButton.onClickEvent += OnHoldButton;
        uiButton.onLeaveEvent += OnLeaveButton;

		TabButtonItem item = new TabButtonItem();
		item.tabID = tabID;
		item.uiButton = uiButton;
		// Any of these child lookups may give null, and ShowTabButton checks each one before it
		// uses it.
		item.uiBorder = Helper.FindInChildren<UIBorder>(uiButton, "Border");
		item.uiBorderLine = Helper.FindInChildren<UIBorder>(uiButton, "Border: Line");
		item.uiTextBlock = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock");
		this.tabButtons.Add(item);
	}

	public UIButton GetTabButtonUI(int tabID)
	{
		TabButtonItem tbi = this.tabButtons.Find(x => x.tabID == tabID);
		if (tbi != null) 
		{
			return tbi.uiButton;
		}
		return null;
	}
	
	public UIElement.VisibilityType GetTabButtonVisibility(int tabID)
	{
		TabButtonItem tbi = this.tabButtons.Find(x => x.tabID == tabID);
		if (tbi != null) 
		{
			return tbi.uiButton.Visibility;
		}
		// An unknown tab ID is reported as Hidden.
		return UIElement.VisibilityType.Hidden;
	}
	
	public void SetTabButtonVisibility(int tabID, UIElement.VisibilityType visibility)
	{
		TabButtonItem tbi = this.tabButtons.Find(x => x.tabID == tabID);
		if (tbi != null) 
		{
			tbi.uiButton.Visibility = visibility;
		}

		// The active ID is cleared even when no button matches, so the next HighlightTab or
		// SelectTab for this ID repaints instead of returning early.
		if (this.activeTabID == tabID)
		{
			this.activeTabID = -1;
		}
	}
	
	public void SetTabButtonName(int tabID, string name)
	{
		TabButtonItem tbi = this.tabButtons.Find(x => x.tabID == tabID);
		if (tbi != null) 
		{
			if (tbi.uiTextBlock != null)
			{
				tbi.uiTextBlock.Text = name;
			}
		}
	}

	/// <summary>
	/// Repaints every tab, making only the matching one look active, and raises no callback;
	/// SelectTab is the variant that also notifies the handler.
	/// </summary>
	public void HighlightTab(int tabID)
	{
		if (this.activeTabID == tabID) return;

		foreach (var tabButtonItem in this.tabButtons)
		{
			ShowTabButton(tabButtonItem, tabButtonItem.tabID == tabID);
		}
		this.activeTabID = tabID;
	}
	
	public void SelectTab(int tabID)
	{
		if (this.activeTabID == tabID) return;

		HighlightTab(tabID);

		if (this.onClickDelegate != null)
		{
			this.onClickDelegate(tabID);
		}
	}
	
	private void ShowTabButton(TabButtonItem tbi, bool isActiveTab)
	{
		if (isActiveTab)
		{
			if (tbi.uiBorder != null)
			{
				tbi.uiBorder.Colour = this.colourActiveBorder;
			}
			if (tbi.uiTextBlock != null)
			{
				tbi.uiTextBlock.FontColour = this.colourActiveText;
				tbi.uiTextBlock.FontSecondaryColour = this.colourActiveText;
				tbi.uiTextBlock.FontTertiaryColour = this.colourActiveText;
			}
			if (tbi.uiBorderLine != null)
			{
				tbi.uiBorderLine.gameObject.SetActive(true);
			}				
		}
		else
		{
			if (tbi.uiBorder != null)
			{
				tbi.uiBorder.Colour = this.colourInactiveBorder;
			}
			if (tbi.uiTextBlock != null)
			{
				tbi.uiTextBlock.FontColour = this.colourInactiveText;
				tbi.uiTextBlock.FontSecondaryColour = this.colourInactiveText;
				tbi.uiTextBlock.FontTertiaryColour = this.colourInactiveText;
			}
			if (tbi.uiBorderLine != null)
			{
				tbi.uiBorderLine.gameObject.SetActive(false);
			}							
		}
	}
	
    private void OnHoldButton(UIControl uiControl)
    {
		// Pressing shows the active look only for the duration of the press; OnLeaveButton
		// restores it according to activeTabID.
		int tabID = (uiControl as UIButton).UserData;
		TabButtonItem tbi = this.tabButtons.Find(x => x.tabID == tabID);
		if (tbi != null) 
		{
			ShowTabButton(tbi, true);
		}		
    }
    private void OnLeaveButton(UIControl uiControl)
    {
		int tabID = (uiControl as UIButton).UserData;
		TabButtonItem tbi = this.tabButtons.Find(x => x.tabID == tabID);
		if (tbi != null) 
		{
			ShowTabButton(tbi, tabID == this.activeTabID);
		}
    }
    private void OnClickButton(UIControl uiControl)
    {
		int tabID = (uiControl as UIButton).UserData;
		// The Fabric event is posted on every release, including a release on the tab that is
		// already active, where SelectTab then returns without doing anything.
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		SelectTab(tabID);
    }
}
public sealed class XUICloseButton : UnityEngine.Object
{
	private UIButton uiButton;
	private UIImage uiImage;
	
	private static readonly Color buttonColor = new Color32((byte)194, (byte)194, (byte)194, (byte)255);
	private static readonly Color buttonColorPressed = new Color32((byte)45, (byte)45, (byte)45, (byte)255);

	public XUICloseButton()
	{
	}

	/// <summary>
	/// The button must have an "Image" child, because its tint is set with no null check.
	/// </summary>
	public void Bind(UIButton uiButton, Action<UIControl> onClickDelegate)
	{
		this.uiButton = uiButton;
		this.uiImage = Helper.FindInChildren<UIImage>(this.uiButton, "Image");
		this.uiImage.TintColour = XUICloseButton.buttonColor;
		this.onClickDelegate = onClickDelegate;

        this.uiButton.ResetAllEvents();
        this.uiButton.onClickEvent += OnHold;
        this.uiButton.onLeaveEvent += OnLeave;
        this.uiButton.onReleaseEvent += OnClick;
	}
		
	private void OnHold(UIControl uiControl)
	{
		// Darker tint while the button is held; leave and release both restore the normal tint.
		this.uiImage.TintColour = XUICloseButton.buttonColorPressed;
	}

	private void OnLeave(UIControl uiControl)
	{
		this.uiImage.TintColour = XUICloseButton.buttonColor;
	}
	
	private void OnClick(UIControl uiControl)
	{
		// Restores the tint, posts a Fabric event, and then passes the released control to the
		// delegate given to Bind, if there is one.
		this.uiImage.TintColour = XUICloseButton.buttonColor;
		Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds");
		if (this.onClickDelegate != null) this.onClickDelegate(uiControl);
	}	

	private Action<UIControl> onClickDelegate = null;
}
