using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

public class MetaDataTests : EngineTest
{
	// Hands a data file's text to the delegate a manager registered with ServerDataManager.RequestDataFile, as the file's arrival does.
	internal static bool FeedDataFile(string fileName, string data)
	{
		FieldInfo queueField = typeof(ServerDataManager).GetField("pendingDataFileQueue", BindingFlags.Instance | BindingFlags.NonPublic);
		List<ServerDataManager.ServerDataFile> queue = (List<ServerDataManager.ServerDataFile>)queueField.GetValue(ServerDataManager.Instance);
		ServerDataManager.ServerDataFile file = queue.Last(x => x.fileName == fileName);
		return file.del(data.Replace('\'', '"'));
	}

	[Fact]
	public void ItemManagerDefinitionsAreFoundByIdAndByType()
	{
		MonoSingletonAuto<ItemManager>.Instance.LoadData();
		Assert.True(FeedDataFile("HeistCommodityCards.JSON", "[{'externalID':18000,'friendlyID':'commodityGold','type':'Gold'},{'externalID':18001,'friendlyID':'commodityCash','type':'Cash'}]"));
		Assert.True(FeedDataFile("HeistPropertyCards.JSON", "[{'externalID':5001,'friendlyID':'propertyBar','rarity':'Rare'}]"));

		CardDefinitionManager defs = MonoSingletonAuto<CardDefinitionManager>.Instance;
		Assert.Equal("commodityCash", defs.CardDefinitionFromExternalID(18001).friendlyID);
		Assert.Equal("Cash", defs.CardDefinitionFromFriendlyID<CommodityCardDefinition>("commodityCash:500").type);
		Assert.Equal(new[] { 18000, 18001 }, defs.CardDefinitions<CommodityCardDefinition>().Select(x => x.externalID));
		Assert.Equal("Rare", defs.CardDefinitionRarity("propertyBar"));
		Assert.Equal(typeof(CommodityCard), defs.CardTypeFromExternalID(18000));
		Assert.Equal(typeof(PropertyCard), defs.CardTypeFromExternalID(5001));
		Assert.Null(defs.CardDefinitionFromFriendlyID<PropertyCardDefinition>("commodityGold"));

		// The commodity manager's instancing delegate reads the amount after the colon.
		Assert.Equal(500, defs.InstanceCardFromFriendlyID("commodityCash:500").CommodityCardAmount());

		// A reloaded file replaces the definitions of its type.
		Assert.True(FeedDataFile("HeistCommodityCards.JSON", "[{'externalID':18002,'friendlyID':'commodityXP','type':'XP'}]"));
		Assert.Null(defs.CardDefinitionFromExternalID(18001));
		Assert.Equal(-1, defs.FriendlyIDToExternalID("commodityCash"));
		Assert.Equal("commodityXP", defs.CardDefinitions<CommodityCardDefinition>().Single().friendlyID);
	}

	[Fact]
	public void CardTypeRangesGiveTheTypeOfUndefinedIDsAndRefuseUnknownTypes()
	{
		CardDefinitionManager defs = MonoSingletonAuto<CardDefinitionManager>.Instance;
		defs.LoadData();
		Assert.False(FeedDataFile("HeistCardTypes.JSON", "[{'cardType':'NoSuchCard','baseExternalID':1,'lastExternalID':9}]"));
		Assert.True(FeedDataFile("HeistCardTypes.JSON", "[{'cardType':'WeaponBaseCard','baseExternalID':1000,'lastExternalID':1999},{'cardType':'WeaponBasePartCard','baseExternalID':4000,'lastExternalID':4999}]"));

		Assert.Equal(typeof(WeaponBaseCard), defs.CardTypeFromExternalID(1999));
		Assert.Null(defs.CardTypeFromExternalID(2000));
		Assert.Equal(4000, defs.CardTypeToBaseExternalID(typeof(WeaponBasePartCard)));
		Assert.True(new MetaCard { ExternalID = 4321 }.IsJigsawCard());
	}

	[Fact]
	public void MetaConstsTimeAndCashToGoldFollowTheirPiecewiseLines()
	{
		MetaConstsManager.LoadData();
		Assert.False(FeedDataFile("NewHeistTweak.JSON", "[]"));
		Assert.True(FeedDataFile("NewHeistTweak.JSON", "[{'timeToGold':[0,0,3600,10,86400,100],'cashToGold':[0,0,1000,5,10000,20]}]"));

		Assert.Equal(0, MetaConstsManager.TimeToGold(TimeSpan.Zero));
		Assert.Equal(5, MetaConstsManager.TimeToGold(TimeSpan.FromMinutes(30)));
		Assert.Equal(10, MetaConstsManager.TimeToGold(TimeSpan.FromHours(1)));
		Assert.Equal(11, MetaConstsManager.TimeToGold(TimeSpan.FromHours(1) + TimeSpan.FromMilliseconds(1)));
		Assert.Equal(55, MetaConstsManager.TimeToGold(TimeSpan.FromSeconds(45000)));
		Assert.Equal(-1, MetaConstsManager.TimeToGold(TimeSpan.FromDays(2)));

		Assert.Equal(3, MetaConstsManager.CashToGold(500));
		Assert.Equal(13, MetaConstsManager.CashToGold(5500));
		Assert.Equal(20, MetaConstsManager.CashToGold(9999));
	}

	[Fact]
	public void MetaConstsValueBelowTheFirstPointTakesTheFirstValue()
	{
		MetaConstsManager.LoadData();
		Assert.True(FeedDataFile("NewHeistTweak.JSON", "[{'timeToGold':[0,0,3600,10,86400,100],'cashToGold':[100,2,1000,5,10000,20]}]"));

		// A build whose end time has just passed leaves a negative span; cash below the first point.
		Assert.Equal(0, MetaConstsManager.TimeToGold(TimeSpan.FromSeconds(-5)));
		Assert.Equal(2, MetaConstsManager.CashToGold(50));
	}

	[Fact]
	public void ExternalProfileWhoseBodyHasNoDefinitionTakesTheFallbackBodyParts()
	{
		MetaConstsManager.LoadData();
		Assert.True(FeedDataFile("NewHeistTweak.JSON", "[{'fallbackBodyParts':[7001,7002]}]"));
		MonoSingletonAuto<CardDefinitionManager>.Instance.LoadData();
		Assert.True(FeedDataFile("HeistCardTypes.JSON", "[{'cardType':'CharacterCard','baseExternalID':3000,'lastExternalID':3999}]"));

		Assert.Equal(new[] { 7001, 7002 }, ProfileManager.Instance.GetExternalProfileBodyParts(new[] { new MetaCard { ExternalID = 3001 } }));
	}

	[Fact]
	public void MetaGachaExpandsARewardIntoTheItemsOfItsParsedEntry()
	{
		MetaGachaManager.LoadData();
		Assert.True(FeedDataFile("GachaBests.JSON", "[{'Name':'gachaBestA','Rewards':['weaponA','commodityGold:50']},{'Name':'gachaOne','Rewards':['weaponB']}]"));

		Assert.Equal(new[] { "weaponA", "commodityGold:50", "commodityCash:500" }, MetaGachaManager.ExpandRewards(new[] { "gachaBestA", "commodityCash:500" }));
		Assert.Equal(new[] { new KeyValuePair<string, bool>("weaponA", false), new KeyValuePair<string, bool>("commodityGold:50", false) }, MetaGachaManager.ExpandRewardEx("gachaBestA"));
		Assert.Equal(new[] { new KeyValuePair<string, bool>("weaponB", true) }, MetaGachaManager.ExpandRewardEx("gachaOne"));
	}

	[Fact]
	public void DailyLoginRewardsComeFromTheDayOrTheLastDayBeforeIt()
	{
		DailyLoginManager daily = MonoSingletonAuto<DailyLoginManager>.Instance;
		daily.LoadData();
		Assert.True(FeedDataFile("DailyLogIn.JSON", "[{'day':1,'cashValue':100,'seconds':20},{'day':3,'cashValue':300,'seconds':30},{'day':5,'cashValue':500,'seconds':40}]"));

		Profile profile = ProfileManager.Instance.GetProfile();
		profile.RainDay = 2;
		profile.RainLastTime = new ServerTime(new DateTime(2020, 5, 10, 15, 30, 0));
		IList<DailyLoginDisplay> rewards = daily.GetActiveRewards();

		Assert.Equal(new[] { 2, 3, 4, 5 }, rewards.Select(x => x.day));
		Assert.Equal(new[] { 100, 300, 300, 500 }, rewards.Select(x => x.denomination));
		Assert.Equal(new[] { 20, 30, 30, 40 }, rewards.Select(x => x.timeSeconds));
		Assert.Equal(new DateTime(2020, 5, 11), rewards[0].startTime.Time());
		Assert.Equal(new DateTime(2020, 5, 14), rewards[3].startTime.Time());
	}

	[Fact]
	public void CardEventScheduleRunsAnEventFromItsStartForItsLength()
	{
		CardEventManager events = MonoSingletonAuto<CardEventManager>.Instance;
		events.LoadData();
		Assert.True(FeedDataFile("HeistCardEvents.JSON", "[{'friendlyID':'eventStanding'},{'friendlyID':'eventSpecial'}]"));
		DateTime day = DateTime.Now.Date.AddDays(-1);
		string schedule = "[{'friendlyID':'eventSpecial','startDate':'" + day.ToString("yyyy-MM-dd") + "','startTime':7,'durationHours':48,'durationMinutes':30},"
			+ "{'friendlyID':'eventSpecial','startDate':'" + day.AddDays(10).ToString("yyyy-MM-dd") + "','startTime':9,'durationHours':1,'durationMinutes':0}]";
		Assert.True(FeedDataFile("HeistCardEventSchedule.JSON", schedule));

		DateTime end;
		Assert.Equal("eventSpecial", events.ScheduledEventItem(out end).friendlyID);
		Assert.Equal(day.AddHours(7).AddMinutes(48 * 60 + 30), end);

		// Between scheduled events the standing event runs until the next start.
		Assert.True(FeedDataFile("HeistCardEventSchedule.JSON", "[{'friendlyID':'eventSpecial','startDate':'" + day.AddDays(10).ToString("yyyy-MM-dd") + "','startTime':9,'durationHours':1,'durationMinutes':0}]"));
		Assert.Equal("eventStanding", events.ScheduledEventItem(out end).friendlyID);
		Assert.Equal(day.AddDays(10).AddHours(9), end);
	}

	// Every upgraded jigsaw piece of a reward is shown, not only the first.
	[Fact]
	public void RewardCardHelperGathersEveryUpgradedModifiedCard()
	{
		CardDefinitionManager defs = MonoSingletonAuto<CardDefinitionManager>.Instance;
		defs.LoadData();
		Assert.True(FeedDataFile("HeistCardTypes.JSON", "[{'cardType':'WeaponBasePartCard','baseExternalID':4000,'lastExternalID':4999}]"));
		MetaConstsManager.LoadData();
		Assert.True(FeedDataFile("NewHeistTweak.JSON", "[{'filterRewardCards':[]}]"));
		ProfileManager profile = ProfileManager.Instance;
		foreach (int id in new[] { 4001, 4002 })
		{
			MetaCard oldCard = new MetaCard { ExternalID = id };
			oldCard.SetValue(1);
			profile.OldCards.Add(oldCard);
			MetaCard newCard = new MetaCard { ExternalID = id };
			newCard.SetValue(2);
			profile.ModifiedCards.Add(newCard);
		}

		List<MetaCard> rewards = new RewardCardHelper().GatherRewards();
		Assert.Equal(new[] { 4001, 4002 }, rewards.Select(x => x.ExternalID));
	}
}
