// Stand-in for the game's meta server: one player's state, kept in memory by profile ID: the profile, the cards (commodities such as cash, gold and XP are cards whose Data[0] is the amount), plots, chests, post, mission stages and PvP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace GameServer
{
	public class Player
	{
		public const int Gold = 18000;
		public const int Cash = 18001;
		public const int XP = 18002;
		public const int AttributeAny = 18003;
		public const int Token = 18011;
		public const int VIPToken = 18012;
		public const int Trophies = 18013;

		// The client's Profile as ResponseProfile sends it.
		public class ProfileData
		{
			public string Name;
			public string AdminID = string.Empty;
			public string InviteID = string.Empty;
			public string CartelUID = string.Empty;
			public string ReqCartelMsg = string.Empty;
			public string FirstLogin = ServerTime.Now();
			public string LastHealthUpdate = ServerTime.Now();
			public float Health;
			public string WeaponInternalID = string.Empty;
			public string BodyInternalID = string.Empty;
			public int LastXPReward = 1;
			public int LastIncomeReward;
			public string FaceBookID = string.Empty;
			public bool PendingPurchase;
			public bool InviteUsed;
			public bool BeatenTheBank;
			public int IconLeaguePersonal;
			public string HaloPersonal = ServerTime.Empty;
			public int RainDay = 1;
			public string RainLastTime = ServerTime.Empty;
		}

		public class Card
		{
			public string InternalID;
			public int ExternalID;
			public List<string> Data = new List<string>();
		}

		public class Plot
		{
			public int ID;
			public int ExternalID;
			public string TimeStartedUpgrade = ServerTime.Empty;
			public string TimeTillUpgrade = ServerTime.Empty;
			public string LastCollected = ServerTime.Empty;
			public float Resources;
			public bool RewardTaken = true;
			public bool Bust;
			public int SkipsUsed;
		}

		public class Chest
		{
			public int ID;
			public string InternalID;
			public string ActiveTime = ServerTime.Now();
			public string[] Rewards;
			public string[] Requests;
		}

		public class Message
		{
			public string InternalID;
			public string TimeStamp = ServerTime.Now();
			public string OpenedDate = ServerTime.Empty;
			public int MsgType;
			public string[] Strs;
			public bool AutoAction;
		}

		// A mission stage's record as MetaStage (StageSS is the stage spreadsheet, Base85 JSON).
		public class Stage
		{
			public string StageSS;
			public int Score;
			public int Played;
			public int Won;
			public bool Completed;
			[JsonIgnore] public int TotalDamage;
			[JsonIgnore] public List<int> TakenBoxes = new List<int>();
		}

		public class StageResult
		{
			public string UID;
			public string StageSS;
			public int TotalDamage;
		}

		public class PvPBase
		{
			public string TimeStamp = ServerTime.Now();
			public int State;
			public int InternalID;
			public int SafeHouseLevel;
			public string Name;
			public int XP;
			public int Trophies;
			public int HeadExternalID;
			public string ProfileID;
			public string[] Rewards = new string[0];
			public string[] Penalties = new string[0];
		}

		public class BattleLog
		{
			public string ProfileID;
			public string TimeStamp = ServerTime.Now();
			public string Name;
			public int XP;
			public int HeadExternalID;
			public bool Defeated;
			public int StageReached;
			public string[] RewardDelta;
		}

		public string ProfileID;
		public string Secret;
		public string SessionID;
		public string AnalID;
		public string GameCentreID = string.Empty;
		public ProfileData Profile = new ProfileData();
		public List<Card> Cards = new List<Card>();
		public SortedDictionary<int, Plot> Plots = new SortedDictionary<int, Plot>();
		public SortedDictionary<int, Chest> Chests = new SortedDictionary<int, Chest>();
		public List<Message> Messages = new List<Message>();
		public Dictionary<string, List<Stage>> Missions = new Dictionary<string, List<Stage>>();
		public List<StageResult> Results = new List<StageResult>();
		public List<PvPBase> Bases = new List<PvPBase>();
		public List<BattleLog> Battles = new List<BattleLog>();
		public string ShieldTime = ServerTime.Empty;
		public string[] ClientData = new string[0];
		public string[] AnalyticData = new string[0];
		public string PlayMission;
		public int PlayStage = -1;
		public PvPBase Attacking;
		public bool MissionCheat;
		public List<string> AppleReceipt = new List<string>();

		// What the request being answered changed, sent back with its reply.
		public List<Card> Changed = new List<Card>();
		public List<string> Removed = new List<string>();

		private int nextID;

		public string NewID()
		{
			nextID++;
			return ProfileID + "-" + nextID;
		}

		public Card Find(string internalID)
		{
			Card card = Cards.FirstOrDefault(c => c.InternalID == internalID);
			if (card == null)
			{
				throw new MetaError("Malformed data:No card " + internalID);
			}
			return card;
		}

		public Card AddCard(int externalID, params string[] data)
		{
			Card card = new Card { InternalID = NewID(), ExternalID = externalID, Data = data.ToList() };
			Cards.Add(card);
			Changed.Add(card);
			return card;
		}

		public void RemoveCard(Card card)
		{
			Cards.Remove(card);
			Changed.Remove(card);
			Removed.Add(card.InternalID);
		}

		public static bool IsCommodity(int externalID)
		{
			return (externalID >= Gold && externalID <= Trophies) || (externalID >= 4000 && externalID <= 4003);
		}

		public int Commodity(int externalID)
		{
			Card card = Cards.FirstOrDefault(c => c.ExternalID == externalID);
			return card == null ? 0 : int.Parse(card.Data[0]);
		}

		// Refuses when the player has less than amount of the commodity.
		public void Afford(int externalID, int amount)
		{
			if (Commodity(externalID) < amount)
			{
				throw new MetaError("Server refused:Not enough " + externalID);
			}
		}

		// Adds (or with a negative amount spends) a commodity; refuses to go below zero.
		public void AddCommodity(int externalID, int amount)
		{
			Afford(externalID, -amount);
			int value = Commodity(externalID) + amount;
			Card card = Cards.FirstOrDefault(c => c.ExternalID == externalID);
			if (card == null)
			{
				AddCard(externalID, value.ToString());
				return;
			}
			card.Data[0] = value.ToString();
			if (!Changed.Contains(card))
			{
				Changed.Add(card);
			}
		}

		// A reward or cost string as the spreadsheets write them: "friendlyID" or "friendlyID:amount".
		public void Give(DataFiles data, string reward, int sign = 1)
		{
			string[] parts = reward.Split(':');
			int externalID = data.ExternalID(parts[0]);
			int amount = parts.Length > 1 ? int.Parse(parts[1]) : 1;
			if (IsCommodity(externalID))
			{
				AddCommodity(externalID, sign * amount);
			}
			else if (sign > 0)
			{
				AddCard(externalID, parts.Length > 1 ? new[] { parts[1] } : new string[0]);
			}
			else
			{
				Card card = Cards.FirstOrDefault(c => c.ExternalID == externalID);
				if (card == null)
				{
					throw new MetaError("Server refused:No " + parts[0]);
				}
				RemoveCard(card);
			}
		}

		// Refuses, before anything is given, what Give would refuse part way through the rewards (with sign -1, the costs): a card it does not know, or more than the player has.
		public void CheckGive(DataFiles data, IEnumerable<string> rewards, int sign = 1)
		{
			Dictionary<int, int> left = new Dictionary<int, int>();
			foreach (string reward in rewards)
			{
				string[] parts = reward.Split(':');
				int externalID = data.ExternalID(parts[0]);
				int have = left.ContainsKey(externalID) ? left[externalID] : IsCommodity(externalID) ? Commodity(externalID) : Cards.Count(c => c.ExternalID == externalID);
				left[externalID] = have + (IsCommodity(externalID) ? sign * (parts.Length > 1 ? int.Parse(parts[1]) : 1) : Math.Min(sign, 0));
				if (left[externalID] < 0)
				{
					throw new MetaError(IsCommodity(externalID) ? "Server refused:Not enough " + externalID : "Server refused:No " + parts[0]);
				}
			}
		}

		// Gives all the rewards (with sign -1, takes all the costs), or refuses before any is given.
		public void GiveAll(DataFiles data, IEnumerable<string> rewards, int sign = 1)
		{
			CheckGive(data, rewards, sign);
			foreach (string reward in rewards)
			{
				Give(data, reward, sign);
			}
		}

		public Stage CurrentStage()
		{
			List<Stage> stages;
			if (PlayMission == null || !Missions.TryGetValue(PlayMission, out stages) || PlayStage < 0 || PlayStage >= stages.Count)
			{
				throw new MetaError("Malformed data:No stage in play");
			}
			return stages[PlayStage];
		}
	}
}
