/*
 * Answers map and property questions from the plots in ProfileManager.Instance.Plots: which plot
 * holds the mansion and at what level, how many plots and buildings are owned, what the next plot
 * costs, and how much cash or items buildings have produced. Most lookups map a plot's ExternalID
 * to building info through MapPlotBuildings.GetFromExternalID. Several of them step back one
 * ExternalID while a building is still under construction or its reward is untaken. Resource
 * figures are accrued from LastCollected against server time and scaled by the business attribute.
 * Nothing is cached, so each call rereads the profile, and the tribute seen flags live in
 * PlayerPrefs.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class PlayerMapManager {

	public static readonly string mansionBuildingType = "Mansion";
	/// <summary>
	/// Matched against neededCard, not bType, so a cartel mansion is recognised by the blueprint
	/// that builds it.
	/// </summary>
	public static readonly string cartelMansionBlueprint = "blueprintCartelMansion";

	/// <summary>
	/// False both before plots are loaded (null list) and when the list is empty.
	/// </summary>
	public static bool GetMapIsSetup() {
		return ProfileManager.Instance.Plots != null && ProfileManager.Instance.Plots.Count > 0;
	}

	// Map funcrtions
	public static int GetHomeStateIndex() {
		// Stays -1 when no plot holds a mansion. This lookup uses the raw ExternalID, without the
		// under-construction step back that the other mansion lookups apply.
		int homePlot = -1;
		if (ProfileManager.Instance.Plots != null) {
			foreach(var plot in ProfileManager.Instance.Plots) {
				var info = MapPlotBuildings.GetFromExternalID( plot.ExternalID );
				if (info != null && info.bType == mansionBuildingType) {
					homePlot = plot.ID;
					break;
				}
			}
		}
		return homePlot;
	}

	public static MapPlotBuildings.Info GetMansionInfo() {
		// Null when no plot resolves to a mansion, which GetPVPEnemyAttackCost checks for.
		MapPlotBuildings.Info mansion = null;
		if (ProfileManager.Instance.Plots != null) {
			foreach(var plot in ProfileManager.Instance.Plots) {
				var externalID = plot.ExternalID;
				
				// If it's a building under construction, get the previous level. This is a rare case where
				// we can't trust the info we get back for this data.
				if (plot.IsBuilding() || !plot.RewardTaken) {
					externalID--;
				}
				var info = MapPlotBuildings.GetFromExternalID( externalID );
				if (info != null && info.bType == mansionBuildingType) {
					mansion = info;
					break;
				}
			}
		}
		return mansion;
	}

	public static int GetMansionLevel() {
		// Defaults to level 1 when no mansion is found or plots are not loaded.
		int mansionLvl = 1;
		if (ProfileManager.Instance.Plots != null) {
			foreach(var plot in ProfileManager.Instance.Plots) {
				var externalID = plot.ExternalID;
				
				// If it's a building under construction, get the previous level. This is a rare case where
				// we can't trust the info we get back for this data.
				if (plot.IsBuilding() || !plot.RewardTaken) {
					externalID--;
				}
				var info = MapPlotBuildings.GetFromExternalID( externalID );
				if (info != null && info.bType == mansionBuildingType) {
					mansionLvl = info.level;
					break;
				}
			}
		}
		return mansionLvl;
	}

	public static int GetPVPSafehouseLevel() {
		int safehouseLevel = 1;
		// Uses the same step back as the mansion lookups but has no bType check, so whatever
		// building sits on the PVP plot supplies the level. The result is 1 if the plot or its
		// info is missing.
		MetaPlot plot = GetPlotData( MetaConstsManager.metaConsts.pvpMexicoPlotID );
		if (plot != null) {
			var externalID = plot.ExternalID;
			if (plot.IsBuilding() || !plot.RewardTaken) {
				externalID--;
			}
			var info = MapPlotBuildings.GetFromExternalID( externalID );
			if (info != null) {
				safehouseLevel = info.level;
			}
		}
		return safehouseLevel;
	}

	public static int GetMaxBuildable() {
		// 0 when no mansion is found or plots are not loaded.
		int maxBuildable = 0;
		if (ProfileManager.Instance.Plots != null) {
			foreach(var plot in ProfileManager.Instance.Plots) {
				var externalID = plot.ExternalID;
				
				// If it's a building under construction, get the previous level. This is a rare case where
				// we can't trust the info we get back for this data.
				if (plot.IsBuilding() || !plot.RewardTaken) {
					externalID--;
				}
				var info = MapPlotBuildings.GetFromExternalID( externalID );
				if (info != null && info.bType == mansionBuildingType) {
					maxBuildable = info.maxBuildable;
					break;
				}
			}
		}
		return maxBuildable;
	}

	public static string GetPVPEnemyAttackCost() {
		string cost = string.Empty;
		var mansion = GetMansionInfo();
		if (mansion != null) {
			// Only the first cost entry is used, and the result is an empty string if there is no
			// mansion or no entries.
			if (mansion.pvpCostToAttack.Length > 0) {
				cost = mansion.pvpCostToAttack[0];
			}
		}
		return cost;
	}

	public static int GetFreePlotID() {
		for (int i = 0; i < ProfileManager.Instance.Plots.Count; i++) {
			// ExternalID 0 marks a plot with no building, the same test GetNumberOwned uses.
			// Returns the first such plot's ID, or -1 if there is none.
			if (ProfileManager.Instance.Plots[i].ExternalID == 0) {
				return ProfileManager.Instance.Plots[i].ID;
			}
		}
		return -1;
	}

	public static bool GetIsCartelMansion(MetaPlot plotData) {
		if (plotData != null) {
			var info = MapPlotBuildings.GetFromExternalID( plotData.ExternalID );
			if (info != null && info.neededCard == cartelMansionBlueprint) {
				return true;
			}
		}
		return false;
	}

	public static bool GetIsMansionLevel1(MetaPlot plotData) {
		if (plotData != null) {
			var info = MapPlotBuildings.GetFromExternalID( plotData.ExternalID );
			if (info != null && info.bType == mansionBuildingType && info.level == 1) {
				return true;
			}
		}
		return false;
	}

	public static void GetBuildingProgress(MetaPlot plotData, out float progress, out string timeLeftToBuildAsString) {
		TimeSpan buildCompleataion;
		GetBuildingProgress( plotData, out progress, out buildCompleataion );
		timeLeftToBuildAsString = MenuMode_Helpers.FormatTime( buildCompleataion );
	}

	public static int GetCostToPurchase(int stateIndex) {
		if (ProfileManager.Instance.Plots == null) {
			return 0;
		}
		// The next plot's cost is indexed by the number of plots held, not counting the PVP plot.
		// For example, 5 plots including the PVP plot give MapPlotData.Get(4).
		int plotCount = ProfileManager.Instance.Plots.Count;
		if (GetPlotData( MetaConstsManager.metaConsts.pvpMexicoPlotID ) != null) {
			plotCount--;
		}
		return MapPlotData.Get( plotCount ).unlockCost;
	}

    public static int GetNumberOwned()
    {
		int count = 0;
		int pvpPlotID = MetaConstsManager.metaConsts.pvpMexicoPlotID;
		if (ProfileManager.Instance.Plots != null) {
			foreach(var v in ProfileManager.Instance.Plots) {
				// Counts only built plots, skipping empty ones (ExternalID 0) and the PVP plot.
				// GetPlotsOwned counts empty plots too.
				if (v.ExternalID != 0 && v.ID != pvpPlotID) {
					count++;
				}
			}
		}
		return count;
	}

	public static int GetNumberOwned(string blueprintFriendlyID) {
		int count = 0;
		if (ProfileManager.Instance.Plots != null) {
			foreach(var v in ProfileManager.Instance.Plots) {
				var info = MapPlotBuildings.GetFromExternalID( v.ExternalID );
				// Matches on the blueprint in neededCard, so any building info made from that
				// blueprint counts.
				if (info != null && info.neededCard == blueprintFriendlyID) {
					count++;
				}
			}
		}
		return count;
	}

	public static string GetNumberOwnedAsText(string blueprintFriendlyID, bool includeAllocation) {
		int owned = GetNumberOwned( blueprintFriendlyID );
		if (includeAllocation) {
			// The cap comes from the blueprint's level 1 info. If there is none, the text falls
			// back to the plain owned count.
			var info = MapPlotBuildings.GetFromBlueprintID( blueprintFriendlyID, 1 );
			if (info != null) {
				return TextManager.Msg( "PROPERTY_Details_OwnedWithLimit" ).Replace( "<VALUE>", owned.ToString() ).Replace( "<MAX>", info.buildMax.ToString() );
			}
		}
		return TextManager.Msg( "PROPERTY_Details_Owned" ).Replace( "<VALUE>", owned.ToString() );
	}

	public static int GetPlotsOwned() {
		int plotCount = 0;
		if (ProfileManager.Instance.Plots != null) {
			// Includes empty plots; only the PVP plot is subtracted.
			plotCount = ProfileManager.Instance.Plots.Count;
			var plot = GetPlotData( MetaConstsManager.metaConsts.pvpMexicoPlotID );
			if (plot != null) {
				plotCount--;
			}
		}
		return plotCount;
	}

	public static MetaPlot GetPlotData(int stateIndex) {
		if (ProfileManager.Instance.Plots != null) {
			// Returns the first plot whose ID equals stateIndex, or null.
			return ProfileManager.Instance.Plots.Find( (x) => x.ID == stateIndex );
		}
		return null;
	}

	public static bool GetResourceBeingBuilt(ref int stateIndex, ref TimeSpan timeRemaining) {
		if (ProfileManager.Instance.Plots != null) {
			foreach(var v in ProfileManager.Instance.Plots) {
				// A plot counts as being built while its upgrade timer is in the future and it is
				// not bust. Only the first such plot is reported, and the ref arguments stay
				// unchanged when none is found.
				if (v.TimeTillUpgrade.IsInTheFuture() && !v.Bust) {
					stateIndex    = v.ID;
					timeRemaining = v.TimeTillUpgrade.SpanToServer();   // remaining time is a time range, so adjust from server->device timeline
					return true;
				}
			}
		}
		return false;
	}

	public static MetaPlot GetResourceBeingBuilt() {
		if (ProfileManager.Instance.Plots != null) {
			foreach(var v in ProfileManager.Instance.Plots) {
				if (v.TimeTillUpgrade.IsInTheFuture() && !v.Bust) {
					return v;
				}
			}
		}
		return null;
	}

	public static int CalculateResourceCashIncomePerHour() {
		int income = 0;
		if (ProfileManager.Instance.Plots != null) {
			foreach (var v in ProfileManager.Instance.Plots) {

				var info = MapPlotBuildings.GetFromExternalID( v.ExternalID );
				if (info == null) {
					continue;
				}
				switch (info.GetBenefitType()) {
					case MapPlotBuildings.Info.BenefitType.Cash:
					case MapPlotBuildings.Info.BenefitType.Extortion:
						// Only Cash and Extortion buildings produce cash, and each rate is rounded
						// before summing. For example, rates 10.4 and 20.6 give 10 + 21 = 31.
						income += Mathf.RoundToInt( info.resourceRate );
						break;
				}
			}
			// AttributeBusinessRemapValue is a percentage. With 150, the total becomes 31 * 1.5 =
			// 46.5, which rounds up to 47.
			float attributeBusiness = ProfileManager.Instance.AttributeBusinessRemapValue() / 100.0f;
			income = Mathf.CeilToInt( income * attributeBusiness );
		}
		return income;
	}

	public static int CalculateResourceCashStorage() {
		int income = 0;
		if (ProfileManager.Instance.Plots != null) {
			foreach (var v in ProfileManager.Instance.Plots) {
				var info = MapPlotBuildings.GetFromExternalID( v.ExternalID );
				if (info == null) {
					continue;
				}
				switch (info.GetBenefitType()) {
					case MapPlotBuildings.Info.BenefitType.Cash:
					case MapPlotBuildings.Info.BenefitType.Extortion:
						// Same sum and business scaling as the hourly income, but using each
						// building's resourceMax capacity.
						income += Mathf.RoundToInt((float)info.resourceMax);
						break;
				}
			}
			float attributeBusiness = ProfileManager.Instance.AttributeBusinessRemapValue() / 100.0f;
			income = Mathf.CeilToInt( income * attributeBusiness );
		}
		return income;
	}

	public static bool GetResourceProgress(MetaPlot plotData, out float progress, out string timeLeftToResource) {
		progress = 0;
		timeLeftToResource = string.Empty;
		var info = MapPlotBuildings.GetFromExternalID( plotData.ExternalID );
		if (info == null || info.resourceType.Length == 0) {
			return false;
		}
		var benefitType = info.GetBenefitType();
		// Only Extortion and Gacha buildings report progress. Anything else returns false with
		// zero progress and empty text.
		if (benefitType != MapPlotBuildings.Info.BenefitType.Extortion && benefitType != MapPlotBuildings.Info.BenefitType.Gacha) {
			return false;
		}
		float resourcesThisFrame = 0;
		// A LastCollected in the future means nothing has accrued yet, so only the stored
		// Resources count. Otherwise the hours since collection times the hourly resourceRate are
		// added.
		if (plotData.LastCollected.IsInTheFuture()) {
			resourcesThisFrame = plotData.Resources;
		} else {
			TimeSpan unclaimed = ProfileManager.Instance.GetServerTime() - plotData.LastCollected.Time();
			double resourcesSinceLastCollction = unclaimed.TotalHours * info.resourceRate;
			resourcesThisFrame = plotData.Resources + (float)resourcesSinceLastCollction;
		}
		if (benefitType == MapPlotBuildings.Info.BenefitType.Extortion) {
			// Extortion progress is the fraction of resourceMax that is filled, and no time text
			// is given.
			resourcesThisFrame /= info.resourceMax;
			progress = Mathf.Clamp01( resourcesThisFrame );
			timeLeftToResource = string.Empty;
		} else {
			// For Gacha the value counts items. Once a whole item is ready there is nothing to
			// count down, so false is returned.
			if (resourcesThisFrame >= 1) {
				return false;
			}
			progress = Mathf.Clamp01( resourcesThisFrame );
			float resourcesToNextItem = 1 - progress;
			// Time to the next item: a rate of 0.25 per hour with 0.5 accrued leaves 0.5, which
			// takes 2 hours.
			float hoursToGetNextItem = resourcesToNextItem / info.resourceRate;
			TimeSpan timeTillProduce = TimeSpan.FromHours( hoursToGetNextItem );
			timeLeftToResource = MenuMode_Helpers.FormatTime( timeTillProduce );
		}
		return true;
	}

	public static bool GetDoesPlotHaveResourcesForCollection(MetaPlot plotData) {
		if (plotData == null) {
			return false;
		}
		var info = MapPlotBuildings.GetFromExternalID( plotData.ExternalID );
		if (info == null || info.resourceType.Length == 0) {
			return false;
		}
		// An Extortion building with a resource type is always reported collectable, without
		// checking the amount.
		if (info.GetBenefitType() == MapPlotBuildings.Info.BenefitType.Extortion) {
			return true;
		}
		int resourcesThisFrame = 0;
		if (plotData.LastCollected.IsInTheFuture()) {
			resourcesThisFrame = Mathf.FloorToInt(plotData.Resources);
		} else {
			TimeSpan unclaimed = ProfileManager.Instance.GetServerTime() - plotData.LastCollected.Time();
			double resourcesSinceLastCollction = unclaimed.TotalHours * info.resourceRate;
			resourcesThisFrame = Mathf.FloorToInt( plotData.Resources + (float)resourcesSinceLastCollction );
			// The cap applies only to accrued amounts; a stored Resources value from the
			// future-timestamp branch is not capped.
			if (resourcesThisFrame > info.resourceMax) {
				resourcesThisFrame = info.resourceMax;
			}
		}
		// The amount is floored before being compared with resourceMinIcon, so 2.9 against a
		// minimum of 3 is not enough.
		return resourcesThisFrame >= info.resourceMinIcon;
	}

	public static int GetPlotResourcesForCollection(MetaPlot plotData) {
		if (plotData == null) {
			return 0;
		}
		var info = MapPlotBuildings.GetFromExternalID( plotData.ExternalID );
		if (info == null || info.resourceType.Length == 0) {
			return 0;
		}
		float resourcesThisFrame = 0;
		if (plotData.LastCollected.IsInTheFuture()) {
			resourcesThisFrame = plotData.Resources;
		} else {
			TimeSpan unclaimed = ProfileManager.Instance.GetServerTime() - plotData.LastCollected.Time();
			double resourcesSinceLastCollction = unclaimed.TotalHours * info.resourceRate;
			resourcesThisFrame = plotData.Resources + (float)resourcesSinceLastCollction;
			if (resourcesThisFrame > info.resourceMax) {
				resourcesThisFrame = info.resourceMax;
			}
		}
		// Non-Gacha amounts are cash, so they are scaled by the business percentage and then
		// floored: 80 with a remap of 125 gives 100. Gacha item counts are only floored.
		if (info.GetBenefitType() != MapPlotBuildings.Info.BenefitType.Gacha) {
			float attributeBusiness = ProfileManager.Instance.AttributeBusinessRemapValue() / 100.0f;
			int cashToCollect = Mathf.FloorToInt( resourcesThisFrame * attributeBusiness );
			return cashToCollect;
		}
		return Mathf.FloorToInt( resourcesThisFrame );
	}

	public static bool GetCanSkipBuildTime(MetaPlot plotData) {
		// The buff value is rounded to a whole number of free skips, and skipping is allowed while
		// SkipsUsed is below it.
		int freeSkips = Mathf.RoundToInt( ProfileManager.Instance.GetBuff( BuffManager.Buffs.PlotSkipBuildingTime ) );
		return plotData.SkipsUsed < freeSkips;
	}

	public static bool GetIsBust(MetaPlot plotData) {
		// Bust only counts while the upgrade timer is running; once it expires, the plot is never
		// reported bust.
		if (plotData.TimeTillUpgrade.IsInTheFuture()) {
			return plotData.Bust;
		}
		return false;
	}

	public static bool GetHasSeenTribute(MetaID id) {
		// Only the key's presence matters; the stored value is never read.
		string key = string.Format( "UI_Map_TributeSeen_{0}", id );
		return PlayerPrefs.HasKey( key );
	}

	public static void MarkTributeAsSeen(MetaID id) {
		string key = string.Format( "UI_Map_TributeSeen_{0}", id );
		if (!PlayerPrefs.HasKey( key )) {
			PlayerPrefs.SetString( key, "Yes" );
		}
	}

	// This is useful for when a brand new plot is bought, so the tribute will appear
	public static void RemoveTributeSeenKnowledge(MetaID id) {
		string key = string.Format( "UI_Map_TributeSeen_{0}", id );
		// Deleting the key makes GetHasSeenTribute return false again for that id.
		PlayerPrefs.DeleteKey( key );
	}
}
