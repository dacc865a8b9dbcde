using System;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ManagerTests : EngineTest
{
	public ManagerTests()
	{
		Assert.NotNull(TestMetaServer.Url);
	}

	[Fact]
	public void CoreInitCreatesEveryManagerOnce()
	{
		Type[] managers =
		{
			typeof(LanguageManager), typeof(TextManager), typeof(ZALVATIAAnalyticsManager), typeof(AnalyticsDataManager), typeof(PurchaseManager),
			typeof(ZALVATIAAdjustManager), typeof(ZALVATIAGameThrive), typeof(SceneManager), typeof(EventManager), typeof(AssetManager),
			typeof(CameraManager), typeof(LightManager), typeof(EnemyManager), typeof(OnGUIManager), typeof(WeaponStatManager),
			typeof(MissionManager), typeof(ProfileManager), typeof(WeaponDatabase), typeof(ShaderManager), typeof(PauseManager),
			typeof(GameCenterSingleton), typeof(CoverPointManager), typeof(ObjectiveManager), typeof(CardDefinitionManager), typeof(ItemManager),
			typeof(MetaWeaponManager), typeof(MetaAbilityManager), typeof(ActionStageManager), typeof(LootDropManager), typeof(ZALVATIAAdManager),
			typeof(ZALVATIATwitterManager),
		};
		List<string> exceptions = new List<string>();
		Application.LogCallback onLog = (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception)
				exceptions.Add(condition);
		};
		Application.logMessageReceived += onLog;
		try
		{
			// Core keeps its once-only flag across the tests' fresh worlds.
			typeof(Core).GetField("coreInitialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			Core.Init();
			ProjectGlobals.CreateManagers();
			RunFrames(2);
		}
		finally
		{
			Application.logMessageReceived -= onLog;
		}

		Assert.Empty(exceptions);
		foreach (Type manager in managers)
		{
			Object[] found = Object.FindObjectsOfType(manager);
			Assert.True(found.Length == 1, manager.Name + ": " + found.Length);
			Assert.Same(ZALVATIA.SingletonGlobals.Root.transform, ((Component)found[0]).transform.parent);
		}
	}

	[Fact]
	public void TextManagerGivesTheShippedEnglishTextOrTheKey()
	{
		Assert.Equal("OK", TextManager.Msg("BTN_OK"));
		Assert.Equal("No Google Play", TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Title"));
		Assert.Equal("NO_SUCH_KEY", TextManager.Msg("NO_SUCH_KEY"));
	}

	[Fact]
	public void StoredLanguageNoLongerOfferedFallsBackToEnglish()
	{
		MonoSingletonAuto<LanguageManager>.Instance.SetLanguageAndStore("French", true);

		// The stored language comes back at the next start; the languages file says French is not offered, so English returns.
		EngineLoop.Reset();
		LanguageManager languages = MonoSingletonAuto<LanguageManager>.Instance;
		Assert.Equal("French", languages.GameLanguage);
		languages.LoadData1();
		Assert.True(MetaDataTests.FeedDataFile(LanguageManager.LanguagesFileName, "[{'languageType':'English','isSupported':true},{'languageType':'French','isSupported':false}]"));
		Assert.Equal("English", languages.GameLanguage);
	}

	[Fact]
	public void PurchaseIsPreValidatedThenAnsweredUnpaidByTheStore()
	{
		FrontEndTests.LogIn();
		MetaConstsManager.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("NewHeistTweak.JSON", "[{'goldTiersA':'gold_small,100,1|gold_big,1200,2'}]"));
		PurchaseManager purchases = MonoSingletonAuto<PurchaseManager>.Instance;
		purchases.PrepareToPurchase((int)OfferManager.StoreMode.Everything);
		PurchaseManager.IapItem item = purchases.IapCacheItems[1];
		Assert.Equal("gold_big", item.productId);

		List<PurchaseManager.PurchaseErrorCodes> answers = new List<PurchaseManager.PurchaseErrorCodes>();
		purchases.RequestPurchase(item, (code, text) => answers.Add(code));
		purchases.RequestPurchase(item, (code, text) => answers.Add(code));
		Assert.Equal(1200, purchases.PurchaseGoldQuantity);
		Assert.True(RunUntil(() => answers.Count == 2));
		Assert.Equal(new[] { PurchaseManager.PurchaseErrorCodes.PreFailed, PurchaseManager.PurchaseErrorCodes.Failed }, answers);
		Assert.Equal("PurchasePreValidate", MonoSingletonAuto<ServerDataManager>.Instance.lastRequestType);
	}

	[Fact]
	public void OfferTriggersOnItsEventAtItsTriggerPointWhileItsExpressionHolds()
	{
		MetaConstsManager.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("NewHeistTweak.JSON", "[{'activeOffers':['offerTest'],'playerBaseHealth':100,'playerBaseRecovery':100,'playerHealthRemap':[0,0,1000,1000],'playerRecoveryRemap':[0,0,1000,1000]}]"));
		MonoSingletonAuto<MetaVIPManager>.Instance.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("VIPBuffs.JSON", "[{'tokensNeeded':0,'healthRestore':100}]"));
		// A logged-in player's state; the offer arrives as the server's experiment message.
		ProfileManager profile = ProfileManager.Instance;
		profile.ClearCards();
		profile.GetProfile().FirstLogin = new ServerTime(DateTime.UtcNow.AddDays(-3));
		profile.GetProfile().LastHealthUpdate = new ServerTime(DateTime.UtcNow);
		profile.logInStatus = ProfileManager.LogInStatus.Ended;
		string offer = "UID=offer1|storageKey=7|triggerEvents=CompleteMission,FailMission|triggerExpression=(timesShown < 1) && (daysSinceFirstLogin >= 2)";
		profile.HandleMessages(JsonMapper.ToObject("{\"CID\":" + (int)CardMessageResponseID.ResponseExperiment
			+ ",\"DataObject\":" + JsonMapper.ToJson(JsonMapper.ToJson(new[] { new MetaExperiment { Name = "offerTest", Id = "1", Value = offer } })) + "}"));

		OfferManager offers = MonoSingletonAuto<OfferManager>.Instance;
		offers.InitOffers();

		// An event the offer does not trigger on, or one not of this trigger point, gives nothing.
		offers.OnTriggerPointEvent(OfferManager.triggerPointEventID_PlayerKilled);
		Assert.Equal(string.Empty, offers.ProcessTriggerPoint(OfferManager.triggerPointID_OnMainMenu_Begin));
		offers.OnTriggerPointEvent(OfferManager.triggerPointEventID_CompleteMission + "_mission1");
		Assert.Equal(string.Empty, offers.ProcessTriggerPoint(OfferManager.triggerPointID_OnCartelMenu_End));

		Assert.Equal("offer1", offers.ProcessTriggerPoint(OfferManager.triggerPointID_OnMainMenu_Begin));
		// The event is used up.
		Assert.Equal(string.Empty, offers.ProcessTriggerPoint(OfferManager.triggerPointID_OnMainMenu_Begin));

		// Once shown, timesShown < 1 no longer holds.
		offers.OnOfferShown("offer1");
		offers.OnTriggerPointEvent(OfferManager.triggerPointEventID_FailMission);
		Assert.Equal(string.Empty, offers.ProcessTriggerPoint(OfferManager.triggerPointID_OnMainMenu_Begin));
	}
}
