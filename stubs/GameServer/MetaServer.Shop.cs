// Stand-in for the game's meta server: spending and buying: shop items (HeistPurchase.JSON), health, cash for gold, the daily reward, store purchase validation (always unpaid: the stand-in cannot check a store receipt) and the debug requests. Prices follow the tweak file NewHeistTweak.JSON as MetaConstsManager reads it.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class MetaServer
	{
		private void AddShopHandlers()
		{
			handlers["PurchaseItem"] = PurchaseItem;
			handlers["PurchasePreValidate"] = (request, player, reply) => player.Profile.PendingPurchase = true;
			handlers["PurchaseValidateAppleSegment"] = (request, player, reply) => player.AppleReceipt.Add(request.Str(0));
			handlers["PurchaseValidateApple"] = (request, player, reply) => Unpaid(player);
			handlers["PurchaseValidateGoogle"] = (request, player, reply) => Unpaid(player);
			handlers["PurchaseHealth"] = PurchaseHealth;
			handlers["PurchaseHealthSegment"] = PurchaseHealthSegment;
			handlers["CashForGold"] = (request, player, reply) => { player.Afford(Player.Cash, -request.Int(0)); player.AddCommodity(Player.Gold, -CashToGold(request.Int(0))); player.AddCommodity(Player.Cash, request.Int(0)); };
			handlers["DailyReward"] = DailyReward;

			handlers["DebugAddReward"] = (request, player, reply) => player.GiveAll(data, request.Strs);
			handlers["DebugSpendCommodity"] = (request, player, reply) => player.AddCommodity(request.Int(1), -request.Int(0));
			handlers["DebugRemoveCard"] = (request, player, reply) => player.RemoveCard(player.Find(request.UID(0)));
			handlers["DebugRemoveAllCards"] = (request, player, reply) => { foreach (Player.Card card in player.Cards.Where(c => !Player.IsCommodity(c.ExternalID)).ToList()) { player.RemoveCard(card); } };
			handlers["DebugResetGameCentre"] = (request, player, reply) => player.GameCentreID = string.Empty;
			handlers["DebugTestFunction"] = (request, player, reply) => { };
			handlers["DebugTestAbilityRandomInitial"] = (request, player, reply) => { };
		}

		private void Unpaid(Player player)
		{
			player.AppleReceipt.Clear();
			player.Profile.PendingPurchase = false;
			throw new MetaError("AppStoreError:Unpaid");
		}

		private JsonNode Tweak(string name)
		{
			JsonNode value = data.Read("NewHeistTweak.JSON")[0][name];
			if (value == null)
			{
				throw new MetaError("Malformed data:No tweak " + name);
			}
			return value;
		}

		// MetaConstsManager.PieceWiseLinear: ranges are (value, result) pairs, rising.
		private static float PieceWiseLinear(float value, JsonNode ranges)
		{
			float[] r = ranges.AsArray().Select(n => (float)n).ToArray();
			for (int i = 2; i < r.Length; i += 2)
			{
				if (r[i] > value)
				{
					return (r[i - 1] - r[i + 1]) * (value - r[i]) / (r[i - 2] - r[i]) + r[i + 1];
				}
			}
			return -1;
		}

		private int CashToGold(int cash)
		{
			return (int)Math.Ceiling(PieceWiseLinear(cash, Tweak("cashToGold")));
		}

		private int TimeToGold(TimeSpan span)
		{
			return (int)Math.Ceiling(PieceWiseLinear((int)Math.Ceiling(Math.Max(0, span.TotalSeconds)), Tweak("timeToGold")));
		}

		// The health pool as ProfileManager.AttributeHealthRemapValue works it out.
		private int HealthPool(Player player)
		{
			int health = (int)Tweak("playerBaseHealth") + player.Commodity(18006) * (int)Tweak("playerHealthIncrement");
			return (int)Math.Ceiling(PieceWiseLinear(health, Tweak("playerHealthRemap")));
		}

		// strs: the item's id: pays its first cost the client can pay (gold, cash, then tokens) and gives its items.
		private void PurchaseItem(Request request, Player player, Reply reply)
		{
			JsonNode item = data.Read("HeistPurchase.JSON").AsArray().FirstOrDefault(i => (string)i["id"] == request.Str(0));
			if (item == null)
			{
				throw new MetaError("Server refused:No item " + request.Str(0));
			}
			string[] costs = Strings(item, "costs").ToArray();
			string cost = new[] { "commodityGold", "commodityCash", "commodityToken" }.Select(c => costs.FirstOrDefault(s => s.Contains(c))).FirstOrDefault(s => s != null);
			string[] items = Strings(item, "items").ToArray();
			player.CheckGive(data, items);
			if (cost != null)
			{
				player.Give(data, cost, -1);
			}
			foreach (string reward in items)
			{
				player.Give(data, reward);
			}
			reply.Data(CardMessageResponseID.ResponseRawRewards, items);
		}

		// Fills health for healthTokensForRecovery tokens.
		private void PurchaseHealth(Request request, Player player, Reply reply)
		{
			int pool = HealthPool(player);
			player.AddCommodity(Player.Token, -(int)Tweak("healthTokensForRecovery"));
			player.Profile.Health = pool;
			player.Profile.LastHealthUpdate = ServerTime.Now();
		}

		// ints: tokens: each restores playerHealthPerToken health, up to the pool.
		private void PurchaseHealthSegment(Request request, Player player, Reply reply)
		{
			float health = Math.Min(HealthPool(player), player.Profile.Health + request.Int(0) * (float)Tweak("playerHealthPerToken"));
			player.AddCommodity(Player.Token, -request.Int(0));
			player.Profile.Health = health;
			player.Profile.LastHealthUpdate = ServerTime.Now();
		}

		// ints: cash total, special (gold) total: once a day.
		private void DailyReward(Request request, Player player, Reply reply)
		{
			if (ServerTime.Parse(player.Profile.RainLastTime).Date == DateTime.UtcNow.Date)
			{
				throw new MetaError("Server refused:Daily reward taken");
			}
			player.Afford(Player.Gold, -request.Int(1));
			player.AddCommodity(Player.Cash, request.Int(0));
			player.AddCommodity(Player.Gold, request.Int(1));
			player.Profile.RainDay++;
			player.Profile.RainLastTime = ServerTime.Now();
		}
	}
}
