using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FrontEndTests : EngineTest
{
	// The front end as GameFlowController brings it up: its scene group object carrying the menu's
	// controllers. The blank scenes stop MenuMode_Boot's loading; the screens are reached directly.
	static MenuController FrontEnd()
	{
		EngineLoop.Reset();
		Core.Init();
		new GameObject("FrontEnd", typeof(SceneGroup), typeof(MenuControllerScenes), typeof(MenuControllerAssets), typeof(MenuController));
		RunFrames(2);
		Assert.Equal(MenuController.MenuModes.boot, MenuController.GetMode());
		return MonoSingleton<MenuController>.Instance;
	}

	// As a screen's button handler: an exception from the blank scene is logged, the frame goes on.
	internal static void Press(MenuController menu, Action handler)
	{
		menu.StartCoroutine(Handler(handler));
		RunFrames(1);
	}

	static IEnumerator Handler(Action handler)
	{
		handler();
		yield break;
	}

	static GameObject Add(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.parent = parent.transform;
		return go;
	}

	// The front end scene's cameras beside the menu, and loaded menu scenes bound as MenuMode_Boot binds them.
	static void LoadScenes(MenuController menu, params string[] scenes)
	{
		GameObject frontEndScene = new GameObject("FrontEndScene");
		menu.transform.parent = frontEndScene.transform;
		Add(frontEndScene, "Main UI Camera", typeof(Camera));
		Add(frontEndScene, "SkyboxCamera", typeof(Camera));
		Add(Add(frontEndScene, "MapCameraUI3D", typeof(Camera)), "MapCameraUI3D Child", typeof(Camera));
		foreach (string scene in scenes)
			new GameObject(scene, typeof(SceneRoot));
		SceneGroup group = MenuController.AttachedSceneGroup;
		group.CreateSceneList(scenes);
		group.LoadAsync();
		Assert.True(RunUntil(() => group.Loaded, 10));
		MenuController.BindSceneRootNodes();
	}

	// The log-in as GameFlowController starts it: profile, data files and the player's state from the meta server.
	internal static void LogIn()
	{
		ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
		profile.StartCoroutine(profile.WaitForInit());
		Assert.True(RunUntil(() => profile.logInStatus == ProfileManager.LogInStatus.Complete));
	}

	// What UIRoot.ProcessInput sends to the control under the pointer.
	static void Tap(Component control)
	{
		control.gameObject.SendMessage("OnClick", Vector2.zero, SendMessageOptions.DontRequireReceiver);
		control.gameObject.SendMessage("OnRelease", Vector2.zero, SendMessageOptions.DontRequireReceiver);
	}

	[Fact]
	public void TransitionToPreviousModeWalksBackThroughTheModeStack()
	{
		MenuController menu = FrontEnd();
		Press(menu, () => MenuController.SetMode(MenuController.MenuModes.noMode));
		Press(menu, () => MenuController.TransitionToMode(MenuController.MenuModes.language));
		Press(menu, () => MenuController.TransitionToMode(MenuController.MenuModes.legal));
		Assert.Equal(MenuController.MenuModes.language, MenuController.GetPreviousMode());

		Press(menu, MenuController.TransitionToPreviousMode);
		Assert.Equal(MenuController.MenuModes.language, MenuController.GetMode());
		Assert.False(MenuController.GetHasPreviousMode(MenuController.MenuModes.legal));

		// the bottom of the stack goes back to the main menu, which clears it
		Press(menu, MenuController.TransitionToPreviousMode);
		Assert.Equal(MenuController.MenuModes.mainMenu, MenuController.GetMode());
		Assert.False(MenuController.GetHasPreviousMode(MenuController.MenuModes.language));
	}

	[Fact]
	public void LanguageButtonAppliesItsLanguageThroughTheDialogAndRestarts()
	{
		Assert.NotNull(TestMetaServer.Url);
		MenuController menu = FrontEnd();
		GameFlowController.ForceRestart = false;
		MetaConstsManager.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("NewHeistTweak.JSON", "[{'languageSortedAvailableList':['English','German','French']}]"));
		MonoSingletonAuto<LanguageManager>.Instance.LoadData1();
		Assert.True(MetaDataTests.FeedDataFile(LanguageManager.LanguagesFileName,
			"[{'languageType':'English','isSupported':true},{'languageType':'German','isSupported':false},{'languageType':'French','isSupported':true}]"));

		LoadScenes(menu, MenuMode_Language.modeScene, "MenuScene_Overlays");
		UIStackPanel languages = Add(MenuController.GetSceneRootNode(MenuMode_Language.modeScene), "StackPanel: Languages", typeof(UIStackPanel)).GetComponent<UIStackPanel>();
		GameObject buttonPrefab = new GameObject("LanguageButton", typeof(UIButton));
		Add(buttonPrefab, "TextBlock", typeof(UITextBlock));
		menu.GetComponent<MenuControllerAssets>().uiPrefabs = new UIPrefabContainer { prefabLanguageButton = buttonPrefab };
		GameObject dialog = Add(MenuController.GetSceneRootNode("MenuScene_Overlays"), "UIRoot:Dialog", typeof(UIRoot), typeof(ModalDialog));
		foreach (string name in new[] { "TextBlock:Title", "TextBlock:Prompt", "TextBlock: CashForGold Value" })
			Add(dialog, name, typeof(UITextBlock));
		Add(dialog, "Image: Banner", typeof(UIImage));
		Add(dialog, "Grid: CashForGold", typeof(UIGrid));
		Add(Add(dialog, "Grid: Card", typeof(UIGrid)), "Card 1", typeof(UIButton));
		foreach (string name in new[] { "Button: Close", "Button: Text", "Button: AlternateText", "Button: Soft Currency", "Button: Hard Currency" })
			Add(Add(dialog, name, typeof(UIButton)), "TextBlock", typeof(UITextBlock));
		MenuController.BindCommonUIElements();
		RunFrames(1);

		// As MenuMode_Boot wakes the modes once the scenes are bound: one button per supported language.
		menu.RawLogicMode(MenuController.MenuModes.language).Awake(menu);
		Press(menu, () => MenuController.TransitionToMode(MenuController.MenuModes.language));
		UITextBlock[] labels = languages.GetComponentsInChildren<UITextBlock>();
		Assert.Equal(new[] { "LANGUAGE_English", "LANGUAGE_French" }, Array.ConvertAll(labels, x => x.TextManagerMessage));

		Tap(labels[1].transform.parent);
		Assert.True(dialog.GetComponent<ModalDialog>().Showing());
		Assert.Equal("English", TextManager.GetLanguage());
		Tap(Helper.FindInChildren<UIButton>(dialog, "Button: Text"));
		RunFrames(1);

		Assert.Equal("French", TextManager.GetLanguage());
		Assert.Equal("French", PlayerPrefs.GetString("GameLanguage"));
		Assert.True(GameFlowController.ForceRestart);
		Assert.Equal(MenuController.MenuModes.exit, MenuController.GetMode());
	}

	[Fact]
	public void ShopPurchasePaidByTheStoreIsRefusedByTheServersValidation()
	{
		Assert.NotNull(TestMetaServer.Url);
		MenuController menu = FrontEnd();
		LogIn();
		MetaConstsManager.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("NewHeistTweak.JSON", "[{'goldTiersA':'gold_small,100,1'}]"));
		LoadScenes(menu, "MenuScene_Overlays");
		GameObject overlays = MenuController.GetSceneRootNode("MenuScene_Overlays");
		Add(overlays, "UIRoot:Dialog", typeof(UIRoot));
		Add(overlays, "UIRoot:ToolTip", typeof(UIRoot));
		GameObject shop = Add(overlays, "UIRoot:ShopDialog", typeof(UIRoot), typeof(ModalShopDialog));
		UIButton pack = Add(shop, "Button: gold_small", typeof(UIButton)).GetComponent<UIButton>();
		Add(pack.gameObject, "TextBlock:GoldAmount", typeof(UITextBlock));
		Add(pack.gameObject, "TextBlock:CrossedGoldAmount", typeof(UITextBlock));
		Add(pack.gameObject, "Grid:CrossedPrice", typeof(UIGrid));
		MenuController.BindCommonUIElements();
		List<string> purchases = new List<string>();
		EventManager.AddListener("OnShopPurchase", (sender, args) => purchases.Add("OnShopPurchase"));
		int gold = ProfileManager.Instance.Gold();

		// As the VIP dialog's gold button opens it.
		Press(menu, () =>
		{
			ModalShopDialog dialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
			if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				dialog.SetActionHandler(null, true);
				dialog.SetCloseHandler(null, true);
				dialog.InvokeDialog(false);
			}
		});
		Assert.True(shop.GetComponent<ModalShopDialog>().Showing());
		Assert.Equal("100", Helper.FindInChildren<UITextBlock>(pack, "TextBlock:GoldAmount").Text);

		Tap(pack);
		Assert.False(UIManager.ProcessControlEvents);
		MonoSingletonAuto<PurchaseManager>.Instance.StorePurchasePaid("receipt", "signature");
		Assert.True(RunUntil(() => UIManager.ProcessControlEvents));

		Assert.Equal("PurchaseValidateGoogle", MonoSingletonAuto<ServerDataManager>.Instance.lastRequestType);
		Assert.False(shop.GetComponent<ModalShopDialog>().Showing());
		Assert.Empty(purchases);
		Assert.Equal(gold, ProfileManager.Instance.Gold());
	}
	[Fact]
	public void DailyLoginScreenClaimsTheDaysRewardFromTheServer()
	{
		Assert.NotNull(TestMetaServer.Url);
		MenuController menu = FrontEnd();
		LogIn();
		LoadScenes(menu, MenuMode_DailyLogin.modeScene);
		GameObject root = MenuController.GetSceneRootNode(MenuMode_DailyLogin.modeScene);
		Add(root, "3DScene");
		GameObject hud = Add(root, "UIGame", typeof(UIRoot));
		GameObject ui = Add(root, "UI", typeof(UIRoot));
		foreach (string panel in new[] { "Panel Xm2", "Panel Xm1", "Panel X", "Panel Xp1", "Panel Xp2" })
		{
			GameObject go = Add(ui, panel);
			Add(go, "Image: Note", typeof(UIImage));
			foreach (string name in new[] { "Header", "FooterText", "FooterCash" })
				Add(go, "TextBlock: " + name, typeof(UITextBlock));
			foreach (string name in new[] { "FooterText", "FooterCash" })
				Add(go, "Border: " + name, typeof(UIBorder));
			foreach (string name in new[] { "Alarm", "Play" })
				Add(go, "Button: " + name, typeof(UIButton));
		}
		for (int digit = 1; digit <= 10000000; digit *= 10)
		{
			Add(hud, "TextBlock: Earned_" + digit, typeof(UITextBlock));
			Add(hud, "TextBlock: NextEarned_" + digit, typeof(UITextBlock));
		}
		Add(hud, "Border: Time", typeof(UIBorder));
		Add(hud, "TextBlock: Rate", typeof(UITextBlock));
		Add(hud, "TextBlock: Time", typeof(UITextBlock));
		new GameObject("HUD", typeof(HUDManager));
		CashSwipe swipe = Add(root, "CashSwipe", typeof(CashSwipe)).GetComponent<CashSwipe>();
		for (int i = 0; i < 11; i++)
			swipe.bankNoteTextures.Add(new Texture2D(1, 1));
		int cash = ProfileManager.Instance.Cash();

		menu.RawLogicMode(MenuController.MenuModes.dailyLogin).Awake(menu);
		Press(menu, () => MenuController.TransitionToMode(MenuController.MenuModes.dailyLogin));
		Tap(Helper.FindInChildren<UIButton>(Helper.FindInChildren(ui, "Panel X"), "Button: Play"));
		RunFrames(2);
		Assert.True(hud.activeSelf);

		// Three upward swipes across the screen spin the roller; the countdown then runs out.
		for (int i = 0; i < 3; i++)
		{
			Input.SetMouse(new Vector3(640, 0, 0), true);
			RunFrames(1);
			Input.SetMouse(new Vector3(640, 720, 0), true);
			RunFrames(1);
			Input.SetMouse(new Vector3(640, 720, 0), false);
			RunFrames(1);
		}
		// The screen hides its game once the server's reply has ended it (the reward cards' dialog is not in the scene).
		Assert.True(RunUntil(() => !hud.activeSelf));
		Assert.Equal(2, ProfileManager.Instance.RainDay());
		Assert.True(swipe.GetCashCollected() > 0);
		Assert.Equal(cash + swipe.GetCashCollected(), ProfileManager.Instance.Cash());
	}

	[Fact]
	public void OfferAtATriggerPointIsShownInItsDialogAndCompletesOnceClosed()
	{
		Assert.NotNull(TestMetaServer.Url);
		MenuController menu = FrontEnd();
		LogIn();

		// The offer dialog, hidden in the overlays scene.
		LoadScenes(menu, "MenuScene_Overlays");
		GameObject overlays = MenuController.GetSceneRootNode("MenuScene_Overlays");
		GameObject dialog = Add(overlays, "UIRoot:ContentOfferDialog2", typeof(UIRoot), typeof(ModalOfferDialog));
		UITextBlock title = Add(dialog, "TextBlock:Title", typeof(UITextBlock)).GetComponent<UITextBlock>();
		UIButton back = Add(dialog, "Button: Back", typeof(UIButton)).GetComponent<UIButton>();
		Add(dialog, "Button:Action", typeof(UIButton));
		dialog.GetComponent<UIRoot>().Deactivate();

		// The offer arrives once the log-in has ended, as the server's experiment message; it triggers
		// on the return to the front end that MenuMode_Boot records.
		MetaConstsManager.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("NewHeistTweak.JSON", "[{'activeOffers':['offerTest'],'offerContent':['content1'],'playerHealthRemap':[0,0,1000,1000],'playerRecoveryRemap':[0,0,1000,1000]}]"));
		MonoSingletonAuto<OfferContentManager>.Instance.LoadData2();
		string offer = "UID=offer1|storageKey=7|contentID=content1|skuID=pack1|activeTimeMinutes=60|triggerEvents=ReturnToUI|triggerExpression=timesShown < 1";
		ProfileManager.Instance.HandleMessages(LitJson.JsonMapper.ToObject("{\"CID\":" + (int)CardMessageResponseID.ResponseExperiment
			+ ",\"DataObject\":" + LitJson.JsonMapper.ToJson(LitJson.JsonMapper.ToJson(new[] { new MetaExperiment { Name = "offerTest", Id = "1", Value = offer } })) + "}"));
		OfferManager offers = MonoSingletonAuto<OfferManager>.Instance;
		offers.InitOffers();

		List<bool> completed = new List<bool>();
		Press(menu, () => MenuMode_Helpers.ProcessOfferTriggerPoint(OfferManager.triggerPointID_OnMainMenu_Begin, completed.Add));
		RunFrames(2);
		Assert.True(dialog.GetComponent<ModalOfferDialog>().Showing());
		Assert.True(offers.presentingOffer);
		Assert.Equal("content1_TextBlock:Title", title.Text);
		Assert.Empty(completed);

		Tap(back);
		RunFrames(2);
		Assert.False(dialog.GetComponent<ModalOfferDialog>().Showing());
		Assert.Equal(new[] { false }, completed);
		Assert.Equal(1, MonoSingletonAuto<AnalyticsDataManager>.Instance.GetOfferCounter("offer1"));
	}
}
