/*
 * Drives a menu screen that offers a rewarded video ad. Awake looks up the scene's controls once
 * and fills the reward icon and count from a config string. Begin installs the button handler and
 * shows either the play button or the closed-info text, depending on whether an ad is available.
 * Update sizes the screen grid's margins from the rendered root size, and End undoes Begin's
 * handler installs. A click turns off UI input until the ad callback refreshes availability and
 * turns input back on.
 */
#pragma warning disable 109

using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public sealed class MenuMode_Cinema : MenuMode
{
	// Variables
	private bool isFirstAd;
	
	// UI
	UIGrid uiGridRoot;
	UIGrid uiGridScreen;
	private UIImage uiImage_RewardType;
	private UITextBlock uiTextBlock_RewardCount;
	
	// UI buttons
	private XUIButton uiButton_Cinema = new XUIButton();
	
	private UITextBlock uiTextBlock_InfoClosed;
	// Init
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		
		GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);
		uiGridRoot = Helper.FindInChildren<UIGrid>(sceneRootNode, "Grid: Root");
		uiGridScreen = Helper.FindInChildren<UIGrid>(sceneRootNode, "Grid: Screen");
		
		uiButton_Cinema.Bind(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: PlayMovie"), OnClickPlayMovie, XUIButton.StateType.AnimateBorderColours);
		
		uiImage_RewardType = Helper.FindInChildren<UIImage>(sceneRootNode, "Image: Reward");
		uiTextBlock_RewardCount = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: Reward");
		
		
		// The value is expected as "type:count", e.g. "commodityGold:5" gives the gold icon and
		// the text "5". Any other number of parts leaves the icon and text as they were, and an
		// unrecognised type sets only the count.
		string rewardValueString = MetaConstsManager.metaConsts.watchAdvertReward;
		string[] splitValue = rewardValueString.Split(':');
		if (splitValue.Length == 2)
		{
			if (splitValue[0] == "commodityCash") 
			{
				uiImage_RewardType.AtlasSprite = "DollarSmall";
			}
			else if (splitValue[0] == "commodityGold") 
			{
				uiImage_RewardType.AtlasSprite = "GoldSmall";
			}
			else if (splitValue[0] == "commodityToken") 
			{
				uiImage_RewardType.AtlasSprite = "TokensSmall_Icon";
			}
			uiTextBlock_RewardCount.Text = splitValue[1];
		}

		uiTextBlock_InfoClosed = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock:InfoClosed");
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();
		ModalTopStripDialog.ShowBackButton(null);
		ModalBottomStripDialog.Disable();
		
		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(modeScene);
	}
	
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// Height stays zero until the grid has been laid out, so margins are not computed from an
		// empty size.
		if (uiGridRoot.RenderSize.height > 0.0f)
		{
			float uiScreenWidth = (uiGridRoot.RenderSize.width / UIManager.DefinitionScalar);
			float uiScreenHeight = (uiGridRoot.RenderSize.height / UIManager.DefinitionScalar);
			
			// Margins scale with height against a 1024 reference; at height 1024 they are top 218,
			// bottom 218, left 203 and right 567.
			int topMargin = Mathf.RoundToInt((uiScreenHeight * 218.0f / 1024.0f));
			int bottomMargin = Mathf.RoundToInt((uiScreenHeight * 218.0f / 1024.0f));
			int leftMargin = Mathf.RoundToInt((uiScreenHeight * 203.0f / 1024.0f));
			int rightMargin = Mathf.RoundToInt((uiScreenHeight * 567.0f / 1024.0f));

			// On a screen wider than it is tall this is negative, so top and bottom grow. With
			// width 1366 and height 1024 it is -171, making both 389. On a taller screen it
			// shrinks them, clamped at zero.
			int halfTrimAmount = Mathf.RoundToInt((uiScreenHeight - uiScreenWidth) * 0.5f);
			
			topMargin = Mathf.Max(0, topMargin - halfTrimAmount);
			bottomMargin = Mathf.Max(0, bottomMargin - halfTrimAmount);
			
			uiGridScreen.Margin = new RectOffset(topMargin, bottomMargin, leftMargin, rightMargin);
			uiGridScreen.gameObject.SetActive(true);
		}
	}
	public override void End(MenuController menuController, int nextMode)
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();
		
		// Removes the handlers that Begin installed, keeping the install and remove calls paired.
		RemoveButtonHandlers();
		RemoveEventListeners();
	}

	// Buttons
	private void AddButtonHandlers()
	{
		uiButton_Cinema.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		uiButton_Cinema.RemoveEventHandlers();
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	// Update Menu Scene

	private void InitMenuScene(MenuController menuController)
	{

		MenuController.DisableAllCameras();
		
		Camera sceneCamera = MenuController.GetSceneCamera(modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;

		bool videoAdAvailable = MonoSingleton<MenuController>.Instance.VideoAdAvailable();
		uiButton_Cinema.SetActive(videoAdAvailable);
		uiTextBlock_InfoClosed.gameObject.SetActive(!videoAdAvailable);

		if (videoAdAvailable)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdAvailable();
		}

		// The first click after Begin skips the Available and Wanted events, because Begin already
		// reported availability. Later clicks report both.
		isFirstAd = true;

		// Hidden until Update has set its margins.
		uiGridScreen.gameObject.SetActive(false);

		MenuController.SetUIRootCamera(modeScene);
	}
	
	// Selection / Deselection
	private void OnClickPlayMovie(UIControl ctrl)
	{
		// Input stays blocked until the ad callback below sets this back to true.
		UIManager.ProcessControlEvents = false;
		if (isFirstAd == false)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdAvailable();
			MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdWanted();
		}
		
		List<GameObject> uiRoot = new List<GameObject>();
		uiRoot.Add(MenuController.GetSceneRootNode(modeScene));
		uiRoot.Add(MenuController.GetSceneRootNode("MenuScene_Overlays"));

		MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdStarted();

		// The callback re-reads availability, because playing an ad may use up the only one. It
		// logs completion only when the ad was shown.
		MonoSingleton<MenuController>.Instance.PlayUIAdMovie(uiRoot.ToArray(), delegate (bool shown)
		{
			bool videoAdAvailable = MonoSingleton<MenuController>.Instance.VideoAdAvailable();
			uiButton_Cinema.SetActive(videoAdAvailable);
			uiTextBlock_InfoClosed.gameObject.SetActive(!videoAdAvailable);

			if (shown)
			{
				MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdCompleted();
			}
			UIManager.ProcessControlEvents = true;
			isFirstAd = false;

			return true;
		});
	}

	// Event listeners
	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	// Construction
	public static readonly string modeScene = "MenuScene_Cinema";
	
	protected override string[] DoEnumerateScenes()
	{
		// The mode needs only its own scene.
		return new string[] { modeScene };
	}
}
