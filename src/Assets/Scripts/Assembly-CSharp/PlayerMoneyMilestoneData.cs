/*
 * Loads money milestone rows, each an income threshold with reward IDs, from MoneyMilestones.JSON
 * through ServerDataManager. The callback parses them into milestoneInfo and sorts them by
 * neededIncome, ascending. On a parse failure it returns false and leaves earlier data in place.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public static class PlayerMoneyMilestoneData {

	public sealed class Info {
		public int neededIncome;
		public string[] rewards;
	}

	static List<Info> milestoneInfo = null;

	static ServerDataManager.ServerResponseDataFile OnMilestoneDataLoaded = (data) => {
		try {
			milestoneInfo = JsonMapper.ToObject<List<Info>>( data );
		} catch {
			return false;
		}
		milestoneInfo.Sort( (Info x, Info y) => x.neededIncome.CompareTo( y.neededIncome ) );
		return true;
	};

	public static void LoadData() {
		ServerDataManager.Instance.RequestDataFile( "MoneyMilestones.JSON", OnMilestoneDataLoaded );
	}
}
