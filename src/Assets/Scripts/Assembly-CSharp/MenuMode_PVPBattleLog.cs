/*
 * Shows the player's PvP battle history as a scrolling stack of panels, one per log entry. Awake
 * must run before Begin, because it finds the stack panel that InitMenuScene later fills.
 * InitMenuScene copies the profile's battle log, sorts it newest first and builds a UIBattlePanel
 * for each entry, styling it as new or old by comparing its timestamp with the static viewFrom
 * cutoff. Every frame, Update refreshes each panel's elapsed-time text. End cleans up the panels
 * and clears the list so the next Begin starts from an empty stack.
 */
using System;
using System.Collections.Generic;

public sealed class MenuMode_PVPBattleLog : MenuMode
{
	public static readonly string modeScene = "MenuScene_PVPBattleLog";

	/// <summary>
	/// Cutoff passed to IsInTheFuture for each entry; the result picks the new or old styling.
	/// Being static, it keeps its value across visits to this mode and is shared by every instance.
	/// </summary>
	public static ServerTime viewFrom;

	private UIScrollViewer uiScrollViewer;
	private UIStackPanel uiStackPanel;

	/// <summary>
	/// Holds one panel per log entry, in display order; Update walks it each frame, and End empties
	/// it.
	/// </summary>
	private List<UIBattlePanel> battleUIList = new List<UIBattlePanel>();

	static MenuMode_PVPBattleLog()
	{
		// Starts at a fixed early point, so until something reassigns it, every entry is compared
		// against that constant.
		MenuMode_PVPBattleLog.viewFrom = new ServerTime(new DateTime(2000, 1, 1));
	}

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		UnityEngine.GameObject sceneRootNode = MenuController.GetSceneRootNode("MenuScene_PVPBattleLog");
		this.uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(sceneRootNode, "ScrollViewer");
		this.uiStackPanel = Helper.FindInChildren<UIStackPanel>(sceneRootNode, "StackPanel");
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		this.RegisterEventListeners();
		// Panels are built here, before the forced UI root update at the end of Begin, so that
		// update runs over the filled stack panel.
		this.InitMenuScene(menuController);
		this.AddButtonHandlers();
		ModalTopStripDialog.ShowBackButton(null);
		ModalBottomStripDialog.Disable();
		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate("MenuScene_PVPBattleLog");
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		// Refreshes each panel's relative time text, so labels such as minutes ago advance while
		// the screen stays open.
		foreach (MenuMode_PVPBattleLog.UIBattlePanel bUI in this.battleUIList)
		{
			bUI.Update();
		}
	}

	public override void End(MenuController menuController, int nextMode)
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();

		// Order matters: panels are cleaned up and the list cleared before their GameObjects are
		// destroyed. Without the Clear, the next Begin would append a second set and Update would
		// still touch panels whose objects are gone.
		foreach (MenuMode_PVPBattleLog.UIBattlePanel bUI in this.battleUIList)
		{
			bUI.CleanUp();
		}
		this.battleUIList.Clear();

		this.uiStackPanel.DestroyChildElements();

		this.RemoveButtonHandlers();
		this.RemoveEventListeners();
	}

	private void AddButtonHandlers()
	{
	}

	private void RemoveButtonHandlers()
	{
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		UnityEngine.Camera current = MenuController.GetSceneCamera("MenuScene_PVPBattleLog");
		// GetComponent on the returned camera resolves to the Camera on the same GameObject, which
		// is then enabled after DisableAllCameras turned it off.
		current.GetComponent<UnityEngine.Camera>().enabled = true;
		MenuController.SetUIRootCamera("MenuScene_PVPBattleLog");

		// Sort by time, newest first
		List<MetaPvPBattleLog> sortedLog = new List<MetaPvPBattleLog>(MonoSingletonAuto<ProfileManager>.Instance.PvpBattleLog);
		// Comparing y to x rather than x to y gives descending order; with stamps 10 and 20, the
		// entry at 20 comes first.
		sortedLog.Sort((x, y) => y.TimeStamp.Time().CompareTo(x.TimeStamp.Time()));

		foreach (MetaPvPBattleLog battleLog in sortedLog)
		{
			UIBattlePanel uiPanel = new UIBattlePanel();
			UnityEngine.GameObject battlePanelGO = uiPanel.CreateAndBind(this);

			bool isNew = battleLog.TimeStamp.IsInTheFuture(viewFrom);

			uiPanel.Populate(battleLog, isNew);

			this.battleUIList.Add(uiPanel);
			// Children are added in sorted order, so the stack shows the newest battle at the top.
			this.uiStackPanel.AddChild(battlePanelGO.GetComponent<UIElement>());
		}
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { MenuMode_PVPBattleLog.modeScene };
	}

	/// <summary>
	/// Wraps one instantiated battle-log prefab. Bind caches its child widgets, Populate fills them
	/// from one log entry, and Update rewrites the time label. CreateAndBind must come before
	/// Populate, because Populate writes to every widget that Bind looks up.
	/// </summary>
	private sealed class UIBattlePanel : UnityEngine.Object
	{
		private static readonly UnityEngine.Color colourStatusWon = new UnityEngine.Color32(37, 173, 96, 255);
		private static readonly UnityEngine.Color colourStatusLost = new UnityEngine.Color32(230, 76, 60, 255);

		private static readonly UnityEngine.Color colourStatusBkgndWon = new UnityEngine.Color32(48, 167, 85, 255);
		private static readonly UnityEngine.Color colourStatusBkgndLost = new UnityEngine.Color32(192, 57, 43, 255);
		private static readonly UnityEngine.Color colourStatusBkgndOld = new UnityEngine.Color32(43, 44, 46, 255);

		private static readonly UnityEngine.Color colourStatusIconNew = new UnityEngine.Color32(255, 255, 255, 255);
		private static readonly UnityEngine.Color colourStatusIconOld = new UnityEngine.Color32(128, 128, 128, 255);

		private static readonly UnityEngine.Color colourTrophyWon = new UnityEngine.Color32(37, 173, 96, 255);
		private static readonly UnityEngine.Color colourTrophyLost = new UnityEngine.Color32(230, 76, 60, 255);

		private MenuMode_PVPBattleLog parentObject;
		private MetaPvPBattleLog battleLog;
		private bool isNew;

		private UnityEngine.GameObject goObject;
		private UnityEngine.GameObject goCashRoot;
		private UnityEngine.GameObject goTrophyRoot;
		private UISystemText uiSystemTextName;
		private UITextBlock uiTextBlockLevel;
		private UITextBlock uiTextBlockStatus;
		private UITextBlock uiTextBlockCash;
		private UITextBlock uiTextBlockTrophy;
		private UITextBlock uiTextBlockNew;
		private UITextBlock uiTextBlockTime;
		private UIBorder uiBorderStatus;
		private UIImage uiImageLevelBar;
		private UIImage uiImageStatus;
		private XUIButton buttonMenu = new XUIButton();

		public UnityEngine.GameObject CreateAndBind(MenuMode_PVPBattleLog parentObject)
		{
			this.parentObject = parentObject;

			// Each panel gets its own copy of the shared prefab; the caller parents it by adding
			// it to the stack panel.
			this.goObject = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabBattleLogPanel) as UnityEngine.GameObject;
			this.Bind(this.goObject);

			return this.goObject;
		}

		public void Bind(UnityEngine.GameObject goParent)
		{
			this.goObject = goParent;
			this.goCashRoot = Helper.FindInChildren(this.goObject, "Grid: Cash");
			this.goTrophyRoot = Helper.FindInChildren(this.goObject, "Grid: Trophy");
			this.uiSystemTextName = Helper.FindInChildren<UISystemText>(this.goObject, "SystemText: Name");
			this.uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Level");
			this.uiTextBlockStatus = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Status");
			this.uiTextBlockCash = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Cash");
			this.uiTextBlockTrophy = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Trophy");
			this.uiTextBlockNew = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock:New");
			this.uiTextBlockTime = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Time");
			this.uiBorderStatus = Helper.FindInChildren<UIBorder>(this.goObject, "Border:LeftTop");
			this.uiImageLevelBar = Helper.FindInChildren<UIImage>(this.goObject, "Image: LevelBar");
			this.uiImageStatus = Helper.FindInChildren<UIImage>(this.goObject, "Image: WinOrDefeat");

			// Clicks on the panel's menu button are routed to OnClickMenu, which opens the
			// opponent's profile.
			this.buttonMenu.Bind(Helper.FindInChildren<UIButton>(this.goObject, "Button: Menu"), new Action<UIControl>(this.OnClickMenu), XUIButton.StateType.AnimateBorderColours);
			this.buttonMenu.InstallEventHandlers();
		}

		public void CleanUp()
		{
		}

		public void Populate(MetaPvPBattleLog battleLog, bool isNew)
		{
			this.battleLog = battleLog;
			this.isNew = isNew;

			this.uiSystemTextName.Text = this.battleLog.Name;

			// Level comes from the entry's XP and rank from the level; the bar's fill shows
			// progress within the rank and its tint shows the rank.
			int level = PlayerPromotionData.GetLevel(this.battleLog.XP);
			int rank = MenuMode_Helpers.GetRank(level);
			this.uiImageLevelBar.FillAmount = MenuMode_Helpers.GetNormalisedRankProgress(level);
			this.uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank);
			this.uiTextBlockLevel.Text = level.ToString();

			this.uiTextBlockStatus.TextManagerMessage = (this.battleLog.Defeated ? "BATTLELOG_Panel_LostPrompt" : "BATTLELOG_Panel_WonPrompt");
			
			// New entries get a red or green background by outcome; old entries get the same dark
			// grey whether won or lost.
			this.uiBorderStatus.Colour = this.isNew ? (this.battleLog.Defeated ? UIBattlePanel.colourStatusBkgndLost : UIBattlePanel.colourStatusBkgndWon) : UIBattlePanel.colourStatusBkgndOld;
			this.uiImageStatus.AtlasSprite = (this.battleLog.Defeated ? "PVP_Log_Defeat" : "PVP_Log_Victory");
			this.uiImageStatus.TintColour = this.isNew ? UIBattlePanel.colourStatusIconNew : UIBattlePanel.colourStatusIconOld;

			// Both grids start hidden, and each is shown only if a matching reward entry turns up,
			// so an entry with no cash or trophy delta shows neither.
			this.goCashRoot.SetActive(false);
			this.goTrophyRoot.SetActive(false);
			foreach (string rewardDelta in this.battleLog.RewardDelta)
			{
				if (rewardDelta.Contains("commodityCash"))
				{
					// Entries are split on the colon, and the part after it is the amount. A
					// missing colon throws IndexOutOfRangeException, and a non-numeric amount
					// makes Convert.ToInt32 throw FormatException.
					string[] components = rewardDelta.Split(':');

					int value = Convert.ToInt32(components[1]);
					// A minus is added only on a loss with a positive amount: "commodityCash:50"
					// on a defeat shows "-50", "0" stays "0", and "-50" is left as is rather than
					// becoming "--50".
					this.uiTextBlockCash.Text = (this.battleLog.Defeated && value > 0 ? "-" : string.Empty) + components[1];
					this.goCashRoot.SetActive(true);
				}
				else if (rewardDelta.Contains("commodityTrophy"))
				{
					string[] components = rewardDelta.Split(':');
					// Unlike cash, the minus is added on every loss without checking the value, so
					// "commodityTrophy:12" shows "-12".
					this.uiTextBlockTrophy.Text = (this.battleLog.Defeated ? "-" : string.Empty) + components[1];
					this.goTrophyRoot.SetActive(true);
				}
			}

			if (this.battleLog.Defeated)
			{
				this.uiTextBlockStatus.FontColour = UIBattlePanel.colourStatusLost;
				this.uiTextBlockTrophy.FontColour = UIBattlePanel.colourTrophyLost;
			}
			else
			{
				this.uiTextBlockStatus.FontColour = UIBattlePanel.colourStatusWon;
				this.uiTextBlockTrophy.FontColour = UIBattlePanel.colourTrophyWon;
			}

			this.uiTextBlockNew.Text = this.isNew ? TextManager.Msg("BATTLELOG_Panel_NewPrompt") : string.Empty;

			this.buttonMenu.SetActive(true);

			// Called here so the time label is filled at once instead of staying empty until the
			// next frame's Update.
			this.Update();
		}

		public void Update()
		{
			// Picks the largest unit that is at least one and floors it. A span of 1.5 days shows
			// 1 day, and 3 hours 59 minutes shows 3 hours.
			TimeSpan span = this.battleLog.TimeStamp.SpanFromServer();
			if (span.TotalDays >= 1.0)
			{
				int days = UnityEngine.Mathf.FloorToInt((float) span.TotalDays);
				this.uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Days").Replace("<VALUE>", days.ToString());
			}
			else if (span.TotalHours >= 1.0)
			{
				int hours = UnityEngine.Mathf.FloorToInt((float) span.TotalHours);
				this.uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Hours").Replace("<VALUE>", hours.ToString());
			}
			else if (span.TotalMinutes >= 1.0)
			{
				int minutes = UnityEngine.Mathf.FloorToInt((float) span.TotalMinutes);
				this.uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Minutes").Replace("<VALUE>", minutes.ToString());
			}
			else
			{
				// Anything under a minute lands here and shows whole seconds.
				int seconds = UnityEngine.Mathf.FloorToInt((float) span.TotalSeconds);
				this.uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Seconds").Replace("<VALUE>", seconds.ToString());
			}
		}

		private void OnClickMenu(UIControl uiControl)
		{
			// Deactivates the button before opening the profile; only a later Populate turns it
			// back on.
			this.buttonMenu.SetActive(false);

			MenuMode_ProfileExternal.ShowProfileForPlayer(this.battleLog.ProfileID, this.battleLog.XP, 0);
		}
	}
}
