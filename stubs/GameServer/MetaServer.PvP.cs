// Stand-in for the game's meta server: PvP: the bases of other players offered to attack, attacks and their battle log, shields, and the player's PvP stage cards (their defenders kept in the card's Data[0] as MetaPvPDataStruct).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class MetaServer
	{
		private const int BaseHidden = 1, BaseActive = 2, BaseDestroyed = 3;

		private void AddPvPHandlers()
		{
			handlers["PvPHeartBeat"] = PvPHeartBeat;
			handlers["PvPAttack"] = PvPAttack;
			handlers["PvPAttackStart"] = (request, player, reply) => Attacking(player);
			handlers["PvPAttackEnd"] = PvPAttackEnd;
			handlers["PvPBuyShield"] = PvPBuyShield;
			handlers["PvPDismissBase"] = (request, player, reply) => { PvPBaseOf(player, request.Int(0)).State = BaseHidden; reply.Data(CardMessageResponseID.ResponseBases, player.Bases); };
			handlers["DebugAddBase"] = (request, player, reply) => { OfferBases(player, player.Bases.Count + 1); reply.Data(CardMessageResponseID.ResponseBases, player.Bases); };
			handlers["PvPPlaceDefenders"] = PlaceDefenders;
			handlers["PvPPlaceDefenders2"] = PlaceDefenders;
			handlers["PvPPurchaseDefender"] = PurchaseDefender;
			handlers["PvPUpgrade"] = PvPUpgrade;
			handlers["PvPFinishUpgrade"] = (request, player, reply) => FinishUpgrade(player, player.Find(request.UID(0)), false);
			handlers["PvPCancelUpgrade"] = (request, player, reply) => FinishUpgrade(player, player.Find(request.UID(0)), true);
		}

		// Offers each other player not under a shield as an active base, up to count bases.
		private void OfferBases(Player player, int count)
		{
			foreach (Player other in players.Values.Where(p => p != player && ServerTime.Parse(p.ShieldTime) < DateTime.UtcNow && !player.Bases.Any(b => b.ProfileID == p.ProfileID && b.State == BaseActive)).Take(count - player.Bases.Count(b => b.State == BaseActive)))
			{
				player.Bases.Add(new Player.PvPBase
				{
					State = BaseActive, InternalID = player.Bases.Count, Name = other.Profile.Name, XP = other.Commodity(Player.XP),
					Trophies = other.Commodity(Player.Trophies), ProfileID = other.ProfileID, SafeHouseLevel = 1,
					Rewards = new[] { "commodityCash:" + other.Commodity(Player.Cash) / 10 },
				});
			}
		}

		private void PvPHeartBeat(Request request, Player player, Reply reply)
		{
			OfferBases(player, 3);
			reply.Data(CardMessageResponseID.ResponseBases, player.Bases);
			reply.Data(CardMessageResponseID.ResponsePvPShield, new Dictionary<string, string> { { "ShieldTime", player.ShieldTime } });
			reply.Data(CardMessageResponseID.ResponseBattleLog, player.Battles);
		}

		private static Player.PvPBase PvPBaseOf(Player player, int id)
		{
			Player.PvPBase found = player.Bases.FirstOrDefault(b => b.InternalID == id);
			if (found == null)
			{
				throw new MetaError("Server refused:No base " + id);
			}
			return found;
		}

		private static Player.PvPBase Attacking(Player player)
		{
			if (player.Attacking == null)
			{
				throw new MetaError("Malformed data:No attack");
			}
			return player.Attacking;
		}

		private List<Player.Card> StageCards(Player player)
		{
			HashSet<int> stages = new HashSet<int>(data.Read("PVPStageCards.JSON").AsArray().Select(d => (int)d["externalID"]));
			return player.Cards.Where(c => stages.Contains(c.ExternalID)).ToList();
		}

		// ints: base ID: answers a MetaProceedPlayStage with the defender's PvP stage cards.
		private void PvPAttack(Request request, Player player, Reply reply)
		{
			Player.PvPBase target = PvPBaseOf(player, request.Int(0));
			if (target.State != BaseActive)
			{
				throw new MetaError("Server refused:Base " + target.InternalID + " gone");
			}
			player.Attacking = target;
			player.PlayMission = null;
			List<Player.Card> cards = StageCards(players[target.ProfileID]);
			reply.Generic(dataObject: new Dictionary<string, object>
			{
				{ "GoodToGo", true }, { "CashCap", 0 }, { "BoxCap", 0 }, { "TotalDamage", 0 }, { "ShuffleCost", 0 },
				{ "PvPCards", cards }, { "PvPMaxStage", cards.Count },
			});
		}

		// strs: data validation; ints: won, stage reached, health lost, finish reason.
		private void PvPAttackEnd(Request request, Player player, Reply reply)
		{
			Player.PvPBase target = Attacking(player);
			Player defender = players[target.ProfileID];
			bool won = request.Int(0) != 0;
			player.Profile.Health = Math.Max(0, player.Profile.Health - request.Int(2));
			player.Profile.LastHealthUpdate = ServerTime.Now();
			string[] delta = won ? target.Rewards : new string[0];
			foreach (string reward in delta)
			{
				string[] parts = reward.Split(':');
				int taken = Math.Min(defender.Commodity(data.ExternalID(parts[0])), int.Parse(parts[1]));
				defender.AddCommodity(data.ExternalID(parts[0]), -taken);
				player.AddCommodity(data.ExternalID(parts[0]), taken);
			}
			defender.Changed.Clear();
			defender.Battles.Add(new Player.BattleLog
			{
				ProfileID = player.ProfileID, Name = player.Profile.Name, XP = player.Commodity(Player.XP),
				Defeated = won, StageReached = request.Int(1), RewardDelta = delta,
			});
			target.State = won ? BaseDestroyed : BaseHidden;
			player.Attacking = null;
			reply.Data(CardMessageResponseID.ResponseBases, player.Bases);
		}

		// ints: days: pays the pvpShieldCosts entry of that pvpShieldDays entry.
		private void PvPBuyShield(Request request, Player player, Reply reply)
		{
			int index = Tweak("pvpShieldDays").AsArray().Select(n => (int)n).ToList().IndexOf(request.Int(0));
			if (index < 0)
			{
				throw new MetaError("Server refused:Shield " + request.Int(0));
			}
			player.Give(data, (string)Tweak("pvpShieldCosts")[index], -1);
			DateTime from = ServerTime.Parse(player.ShieldTime) > DateTime.UtcNow ? ServerTime.Parse(player.ShieldTime) : DateTime.UtcNow;
			player.ShieldTime = ServerTime.Of(from.AddDays(request.Int(0)));
			reply.Data(CardMessageResponseID.ResponsePvPShield, new Dictionary<string, string> { { "ShieldTime", player.ShieldTime } });
		}

		private static JsonObject PvPData(Player.Card card)
		{
			if (card.Data.Count == 0 || card.Data[0].Length == 0)
			{
				return JsonNode.Parse("{\"DI\":[],\"DC\":[],\"CI\":[],\"CC\":[],\"O\":\"\",\"S\":0,\"F\":0,\"B\":0}").AsObject();
			}
			return JsonNode.Parse(card.Data[0]).AsObject();
		}

		private static void SetPvPData(Player player, Player.Card card, JsonObject value)
		{
			if (card.Data.Count == 0)
			{
				card.Data.Add(string.Empty);
			}
			card.Data[0] = value.ToJsonString();
			player.Changed.Add(card);
		}

		// UIDs: the PvP stage card, then its defender cards; ints: their counts; strs (PvPPlaceDefenders2): the defender order.
		private void PlaceDefenders(Request request, Player player, Reply reply)
		{
			Player.Card stage = player.Find(request.UID(0));
			string[] defenders = request.UIDs.Skip(1).ToArray();
			foreach (string id in defenders)
			{
				player.Find(id);
			}
			JsonObject value = PvPData(stage);
			value["DI"] = new JsonArray(defenders.Select(d => (JsonNode)d).ToArray());
			value["DC"] = new JsonArray((request.Ints ?? new int[0]).Select(c => (JsonNode)c).ToArray());
			if (request.Strs != null)
			{
				value["O"] = request.Str(0);
			}
			SetPvPData(player, stage, value);
		}

		// UIDs: the PvP stage card and a defender card: one more of that defender among the stage's consumables.
		private void PurchaseDefender(Request request, Player player, Reply reply)
		{
			Player.Card stage = player.Find(request.UID(0));
			Player.Card defender = player.Find(request.UID(1));
			JsonObject value = PvPData(stage);
			List<string> ids = value["CI"].AsArray().Select(n => (string)n).ToList();
			List<int> counts = value["CC"].AsArray().Select(n => (int)n).ToList();
			int index = ids.IndexOf(defender.InternalID);
			if (index < 0)
			{
				ids.Add(defender.InternalID);
				counts.Add(0);
				index = ids.Count - 1;
			}
			counts[index]++;
			value["CI"] = new JsonArray(ids.Select(d => (JsonNode)d).ToArray());
			value["CC"] = new JsonArray(counts.Select(c => (JsonNode)c).ToArray());
			SetPvPData(player, stage, value);
		}

		// UIDs: the PvP stage card; ints: immediate. The next level (externalID + 1) takes its definition's buildTime, or gold for it now.
		private void PvPUpgrade(Request request, Player player, Reply reply)
		{
			Player.Card card = player.Find(request.UID(0));
			JsonNode next = data.Read("PVPStageCards.JSON").AsArray().FirstOrDefault(d => (int)d["externalID"] == card.ExternalID + 1);
			JsonObject value = PvPData(card);
			if (next == null || (long)value["B"] != 0)
			{
				throw new MetaError("Server refused:No upgrade for " + card.ExternalID);
			}
			TimeSpan time = TimeSpan.FromSeconds(Number(next, "buildTime"));
			if (request.Int(0) != 0)
			{
				player.AddCommodity(Player.Gold, -TimeToGold(time));
				time = TimeSpan.Zero;
			}
			value["B"] = long.Parse(ServerTime.Of(DateTime.UtcNow + time));
			SetPvPData(player, card, value);
			if (time == TimeSpan.Zero)
			{
				FinishUpgrade(player, card, false);
			}
		}

		private void FinishUpgrade(Player player, Player.Card card, bool cancel)
		{
			JsonObject value = PvPData(card);
			long end = (long)value["B"];
			if (end == 0 || (!cancel && ServerTime.Parse(end.ToString()) > DateTime.UtcNow))
			{
				throw new MetaError("Server refused:Upgrade of " + card.ExternalID + " not done");
			}
			value["B"] = 0;
			if (!cancel)
			{
				card.ExternalID++;
			}
			SetPvPData(player, card, value);
		}
	}
}
