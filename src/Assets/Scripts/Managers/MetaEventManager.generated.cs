/*
 * Describes a timed game event and answers questions about it against the server clock. The nested
 * classes give the event's data shape: texts per language, rewards by rank or points, raid boss
 * stats, and TW and RB constants. The static eventItem holds the current event. GetEventPeriod
 * places server time among its four boundaries, and GetTimeToNextPeriod and DebugToString build on
 * that. GetTWPointsForAWin scores a win from the event's constants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MetaEventManager : MonoSingletonAuto<MetaEventManager>
{
	public class text
	{
		public string key;
		public string value;	
	};	
	
	public class language
	{
		public string languageCode;
		public List<text> texts;
	};	
	
	public enum EventType
	{
		Unset,
		EventWeapon,
		EventTurfWar,
		EventSpecialEnemy,
		EventRaidBoss
	};	
	
	public enum EventPeriod
	{
		Inactive,
		Notify,
		Active,
		Ended
	};	
	
	/// <summary>
	/// The numeric values are fixed at Cash 0, Gold 1, Weapon 2 and EventEnergy 8, so any stored or
	/// serialized number must use them.
	/// </summary>
	public enum RewardType
	{
		Cash,
		Gold,
		Weapon,
		EventEnergy=8
	};	
	
	public class reward
	{
		public RewardType rewardType;
		public int rewardValue;
	};	
	
	public class leaderBoardReward
	{
		public int rankStart;
		public int rankEnd;
		public List<reward> rewards = new List<reward>();
	};	
	
	public class pointsReward
	{
		public int points;
		public List<reward> rewards = new List<reward>();
	};

	public class RaidBoss
	{
		public string name;
		public int health;
		public int battleTime;
		public bool chainHelp;
		public string prefab;
		public int weapon;
		public float weaponDPS;
		public float enemyDPSMult;
		public float enemyHealthMult;
	};

	public class EventItem
	{
		public string name;
		public int ID;
		public EventType type;
		
		public string bundleURL;
		public string NBackground;
		public string nBlurb;
		public string HUDIcon;
		
		/// <summary>
		/// Event boundaries in milliseconds counted from DateTime.MinValue; the period code
		/// multiplies them by 10000 to get DateTime ticks of 100 nanoseconds each. They are
		/// expected in ascending order: preStart, start, end, postEnd.
		/// </summary>
		public long preStart, start, end, postEnd;
		
		public string EBackground;
		public string EBlurb;
		
		public List<language> languages;
		
		public List<leaderBoardReward> leaderBoardRewards = new List<leaderBoardReward>();
		public List<pointsReward> pointsRewards = new List<pointsReward>();
		
		public int EWStartingWeapon;
		public List<int> EWAvailableWeapons = new List<int>();
		
		//TW CONSTS		
		public float basePointsAdjuster;
		public float level0PointsMultiplier;
		public float levelMaxPointsMultiplier;
		public int TWSearchCost;
		public int TWMaxMorale;
		public int TWMoraleTime;
		public int TWNumBattleMessages;
		public int TWConsumeTruceTime;
		public int TWChooseTimeOut;
		public int TWAttackedTruceTime;
		public int TWFightTruceTime;
		public int TWPointsBase;
		public int TWPointsDiff;
		public int TWPointsMin;
		public int TWPointsMax;
		public int TWMissionIndex;
		
		public int SEStartingWeapon;
		public List<int> SEAvailableWeapons = new List<int>();
		public List<string> SESkins = new List<string>();

		//RB CONSTS
		public List<RaidBoss> RBBosses = new List<RaidBoss>();
		public float RBMVPMult;
		public float RBScoutMult;
		public float RBFinishMult;
		public float RBTeamMult;
		public int RBInterval;
		public int RBStartCost;
		public int RBInviteCost;
	};
	
	public static void LoadData()
	{
		
	}
	
	/// <summary>
	/// Current event, read by every method below; it must be assigned before they are called, and
	/// LoadData does not assign it.
	/// </summary>
	public static EventItem eventItem;
	
	/// <summary>
	/// Checks the boundaries in order and returns the period of the first one not yet reached:
	/// Inactive before preStart, then Notify, Active and Ended. At or after postEnd the event
	/// counts as Inactive again.
	/// </summary>
	public static EventPeriod GetEventPeriod()
	{
		DateTime t = ProfileManager.Instance.DEPRECATEDGetServerTime();
		
		if(t < new DateTime(eventItem.preStart * 10000))
		{
			return EventPeriod.Inactive;
		}
		
		if(t < new DateTime(eventItem.start * 10000))
		{
			return EventPeriod.Notify;
		}
		
		if(t < new DateTime(eventItem.end * 10000))
		{
			return EventPeriod.Active;
		}
		
		if(t < new DateTime(eventItem.postEnd * 10000))
		{
			return EventPeriod.Ended;
		}
		
		return EventPeriod.Inactive;
	}
	
	public static TimeSpan GetTimeToNextPeriod()
	{
		DateTime now = ProfileManager.Instance.DEPRECATEDGetServerTime();
		// Server time is read once here and again inside GetEventPeriod; the result is the time
		// left until the boundary that closes the current period.
		switch(GetEventPeriod())
		{
			case MetaEventManager.EventPeriod.Inactive:
			{
				// Inactive has no upcoming boundary, both before preStart and after postEnd, so
				// the span is zero.
				return new System.TimeSpan();
			}
			case MetaEventManager.EventPeriod.Notify:
			{
				return new DateTime(eventItem.start * 10000) - now;
			}
			case MetaEventManager.EventPeriod.Active:
			{
				return new DateTime(eventItem.end * 10000) - now;
			}
			case MetaEventManager.EventPeriod.Ended:
			{
				return new DateTime(eventItem.postEnd * 10000) - now;
			}
		}
		
		// Needed for compilation, since the compiler does not treat a switch over an enum as
		// exhaustive; it also covers any value outside the four named periods.
		return new System.TimeSpan();
	}
	
	public static string DebugToString()
	{
		string str = "\n";
		TimeSpan ts = GetTimeToNextPeriod();
		switch(GetEventPeriod())
		{
			case MetaEventManager.EventPeriod.Inactive:
			{
				str += "Look out for new events!\n";
				break;
			}
			case MetaEventManager.EventPeriod.Notify:
			{
				str += "New event!\n";
				// In the Notify period the quoted text comes from TextManager rather than from the
				// event name.
				str += "\"" + TextManager.Msg("EventText1") + "\"" + "\n";
				str += "Starts in " + ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s" + "\n";
				break;
			}
			case MetaEventManager.EventPeriod.Active:
			{
				str += "Event Active!\n";
				str += "\"" + eventItem.name + "\"" + "\n";
				str += "Active event ends in " + ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s" + "\n";
				break;
			}
			case MetaEventManager.EventPeriod.Ended:
			{
				str += "Event has ended!\n";
				str += "\"" + eventItem.name + "\"" + "\n";
				str += "Time left to pick up your rewards " + ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s" + "\n";
				break;
			}
		}
		
		str += "\nLeaderboad rewards\n";
		
		foreach(leaderBoardReward lbr in eventItem.leaderBoardRewards)
		{
			str += "Rank " + lbr.rankStart + " - " + lbr.rankEnd + "\n";
			foreach(reward r in lbr.rewards)
			{
				str += " " + r.rewardValue + "x " + r.rewardType + "\n";
			}
		}
		
		str += "\nPoint rewards\n";
		
		foreach(pointsReward pr in eventItem.pointsRewards)
		{
			str += "Points " + pr.points + "\n";
			foreach(reward r in pr.rewards)
			{
				str += " " + r.rewardValue + "x " + r.rewardType + "\n";
			}
		}
		
		return str;
	}
	
	
	public static int GetTWPointsForAWin(int myPoints, int oppPoints)
	{
		int i = oppPoints - myPoints;
		// Float division before flooring rounds negative differences down: with TWPointsDiff 100,
		// a difference of -250 gives -3, where integer division would give -2.
		i = Mathf.FloorToInt((float)i / (float)eventItem.TWPointsDiff);
		// Example with base 10: my 1000 points against an opponent's 1250 gives floor(2.5) = 2,
		// plus 10 = 12 points.
		i = i + eventItem.TWPointsBase;

		// Min is applied before Max, so if TWPointsMin exceeded TWPointsMax the result would be
		// TWPointsMax.
		if(i < eventItem.TWPointsMin)
		{
			i = eventItem.TWPointsMin;
		}

		if(i > eventItem.TWPointsMax)
		{
			i = eventItem.TWPointsMax;
		}
		return i;
	}
}
