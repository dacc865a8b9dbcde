// Stand-in for the game's meta server: the player's plots (HeistPlotData.JSON: unlock costs; HeistPlotBuildings.JSON: what each building level costs, takes, stores and gives) and chests.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class MetaServer
	{
		private void AddPlotHandlers()
		{
			handlers["PlotGetAll"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponsePlots, player.Plots.Values);
			handlers["ChestGetAll"] = (request, player, reply) => { foreach (Player.Chest chest in player.Chests.Values) { reply.Data(CardMessageResponseID.ResponseChest, chest); } };
			handlers["ChestCollect"] = (request, player, reply) => TakeChest(player, reply, request.Int(0), true);
			handlers["ChestDismiss"] = (request, player, reply) => TakeChest(player, reply, request.Int(0), false);
			handlers["PlotUnlockFirst"] = (request, player, reply) => UnlockPlot(player, reply, request.Int(0), true);
			handlers["PlotUnlock"] = (request, player, reply) => UnlockPlot(player, reply, request.Int(0), false);
			handlers["PlotUnlockMexico"] = PlotUnlockMexico;
			handlers["PlotBuild"] = (request, player, reply) => Build(player, reply, request.Int(0), request.Int(1), request.Int(2) != 0);
			handlers["PlotUpgrade"] = (request, player, reply) => Build(player, reply, request.Int(0), PlotOf(player, request.Int(0)).ExternalID + 1, request.Int(1) != 0);
			handlers["PlotCancelBuild"] = PlotCancelBuild;
			handlers["PlotSell"] = PlotSell;
			handlers["PlotCollect"] = PlotCollect;
			handlers["PlotCollectReward"] = PlotCollectReward;
			handlers["PlotFinishBuild"] = PlotFinishBuild;
			handlers["PlotSkipBuild"] = PlotSkipBuild;
			handlers["CheckIncomeReward"] = (request, player, reply) => { foreach (Player.Plot plot in player.Plots.Values.Where(p => p.ExternalID != 0)) { Accumulate(plot); reply.Data(CardMessageResponseID.ResponsePlot, plot); } };
			handlers["DebugNukeItFromOrbit"] = (request, player, reply) => { player.Plots.Clear(); reply.Data(CardMessageResponseID.ResponsePlots, player.Plots.Values); };
		}

		private static Player.Plot PlotOf(Player player, int id)
		{
			Player.Plot plot;
			if (!player.Plots.TryGetValue(id, out plot))
			{
				throw new MetaError("Server refused:Plot " + id + " locked");
			}
			return plot;
		}

		private JsonNode Building(int externalID)
		{
			JsonNode building = data.Read("HeistPlotBuildings.JSON").AsArray().FirstOrDefault(b => (int)b["externalID"] == externalID);
			if (building == null)
			{
				throw new MetaError("Malformed data:No building " + externalID);
			}
			return building;
		}

		private static bool Building(Player.Plot plot)
		{
			return ServerTime.Parse(plot.TimeTillUpgrade) > DateTime.UtcNow;
		}

		// The first plot is free; others cost their unlockCost in cash.
		private void UnlockPlot(Player player, Reply reply, int id, bool first)
		{
			JsonNode info = data.Read("HeistPlotData.JSON").AsArray().FirstOrDefault(p => (int)p["ID"] == id);
			if (info == null || player.Plots.ContainsKey(id) || (first && player.Plots.Count > 0))
			{
				throw new MetaError("Server refused:Plot " + id);
			}
			if (!first)
			{
				player.AddCommodity(Player.Cash, -Number(info, "unlockCost"));
			}
			player.Plots[id] = new Player.Plot { ID = id };
			reply.Data(CardMessageResponseID.ResponsePlot, player.Plots[id]);
		}

		// Unlocks every plot of the Mexico map (the plots named "Mexico...") at no cost.
		private void PlotUnlockMexico(Request request, Player player, Reply reply)
		{
			foreach (JsonNode info in data.Read("HeistPlotData.JSON").AsArray().Where(p => ((string)p["name"] ?? string.Empty).StartsWith("Mexico")))
			{
				int id = (int)info["ID"];
				if (!player.Plots.ContainsKey(id))
				{
					player.Plots[id] = new Player.Plot { ID = id };
				}
			}
			reply.Data(CardMessageResponseID.ResponsePlots, player.Plots.Values);
		}

		// Starts building the level externalID (its cost in cash; immediate finishes it for its time in gold).
		private void Build(Player player, Reply reply, int id, int externalID, bool immediate)
		{
			Player.Plot plot = PlotOf(player, id);
			JsonNode building = Building(externalID);
			if (Building(plot) || (plot.ExternalID != 0 && externalID != plot.ExternalID + 1))
			{
				throw new MetaError("Server refused:Plot " + id + " busy");
			}
			TimeSpan time = TimeSpan.FromSeconds(Number(building, "buildTime") + Number(building, "buildDays") * 86400);
			int gold = immediate ? TimeToGold(time) : 0;
			player.Afford(Player.Gold, gold);
			player.AddCommodity(Player.Cash, -Number(building, "cost"));
			if (immediate)
			{
				player.AddCommodity(Player.Gold, -gold);
				time = TimeSpan.Zero;
			}
			Accumulate(plot);
			plot.ExternalID = externalID;
			plot.TimeStartedUpgrade = ServerTime.Now();
			plot.TimeTillUpgrade = ServerTime.Of(DateTime.UtcNow + time);
			plot.LastCollected = ServerTime.Of(DateTime.UtcNow + time);
			plot.RewardTaken = false;
			plot.SkipsUsed = 0;
			reply.Data(CardMessageResponseID.ResponsePlot, plot);
		}

		private void PlotCancelBuild(Request request, Player player, Reply reply)
		{
			Player.Plot plot = PlotOf(player, request.Int(0));
			if (!Building(plot))
			{
				throw new MetaError("Server refused:Plot " + plot.ID + " not building");
			}
			player.AddCommodity(Player.Cash, Number(Building(plot.ExternalID), "cost"));
			plot.ExternalID = data.Read("HeistPlotBuildings.JSON").AsArray().Any(b => (int)b["externalID"] == plot.ExternalID - 1) && Number(Building(plot.ExternalID), "level") > 1 ? plot.ExternalID - 1 : 0;
			plot.TimeTillUpgrade = ServerTime.Empty;
			plot.RewardTaken = true;
			reply.Data(CardMessageResponseID.ResponsePlot, plot);
		}

		private void PlotSell(Request request, Player player, Reply reply)
		{
			Player.Plot plot = PlotOf(player, request.Int(0));
			JsonNode building = Building(plot.ExternalID);
			if (Building(plot) || building["sellable"] == null || !(bool)building["sellable"])
			{
				throw new MetaError("Server refused:Plot " + plot.ID + " not for sale");
			}
			player.AddCommodity(Player.Cash, Number(building, "refund"));
			player.Plots[plot.ID] = new Player.Plot { ID = plot.ID };
			reply.Data(CardMessageResponseID.ResponsePlot, player.Plots[plot.ID]);
		}

		// Resources grow at the building's resourceRate an hour since last collected, up to resourceMax.
		private void Accumulate(Player.Plot plot)
		{
			if (plot.ExternalID == 0 || Building(plot))
			{
				return;
			}
			JsonNode building = Building(plot.ExternalID);
			DateTime last = ServerTime.Parse(plot.LastCollected);
			float hours = (float)(DateTime.UtcNow - last).TotalHours;
			float rate = building["resourceRate"] == null ? 0 : (float)building["resourceRate"];
			plot.Resources = Math.Min(Number(building, "resourceMax"), plot.Resources + Math.Max(0, hours) * rate);
			plot.LastCollected = ServerTime.Now();
		}

		private void PlotCollect(Request request, Player player, Reply reply)
		{
			Player.Plot plot = PlotOf(player, request.Int(0));
			Accumulate(plot);
			player.AddCommodity(Player.Cash, (int)plot.Resources);
			plot.Resources -= (int)plot.Resources;
			reply.Data(CardMessageResponseID.ResponsePlot, plot);
		}

		private void PlotCollectReward(Request request, Player player, Reply reply)
		{
			Player.Plot plot = PlotOf(player, request.Int(0));
			if (plot.ExternalID == 0 || Building(plot) || plot.RewardTaken)
			{
				throw new MetaError("Server refused:Plot " + plot.ID + " has no reward");
			}
			player.GiveAll(data, Strings(Building(plot.ExternalID), "buildReward"));
			plot.RewardTaken = true;
			reply.Data(CardMessageResponseID.ResponsePlot, plot);
		}

		private void PlotFinishBuild(Request request, Player player, Reply reply)
		{
			Player.Plot plot = PlotOf(player, request.Int(0));
			if (Building(plot))
			{
				throw new MetaError("Server refused:Plot " + plot.ID + " still building");
			}
			reply.Data(CardMessageResponseID.ResponsePlot, plot);
		}

		// Finishes the build now for the time left in gold.
		private void PlotSkipBuild(Request request, Player player, Reply reply)
		{
			Player.Plot plot = PlotOf(player, request.Int(0));
			if (!Building(plot))
			{
				throw new MetaError("Server refused:Plot " + plot.ID + " not building");
			}
			player.AddCommodity(Player.Gold, -TimeToGold(ServerTime.Parse(plot.TimeTillUpgrade) - DateTime.UtcNow));
			plot.TimeTillUpgrade = ServerTime.Now();
			plot.LastCollected = ServerTime.Now();
			plot.SkipsUsed++;
			reply.Data(CardMessageResponseID.ResponsePlot, plot);
		}

		private void TakeChest(Player player, Reply reply, int id, bool collect)
		{
			Player.Chest chest;
			if (!player.Chests.TryGetValue(id, out chest) || (collect && ServerTime.Parse(chest.ActiveTime) > DateTime.UtcNow))
			{
				throw new MetaError("Server refused:No chest " + id);
			}
			if (collect)
			{
				player.CheckGive(data, chest.Requests ?? new string[0], -1);
				player.CheckGive(data, chest.Rewards ?? new string[0]);
				foreach (string cost in chest.Requests ?? new string[0])
				{
					player.Give(data, cost, -1);
				}
				foreach (string reward in chest.Rewards ?? new string[0])
				{
					player.Give(data, reward);
				}
			}
			player.Chests.Remove(id);
			reply.Add(CardMessageResponseID.ResponseRemoveChest)["DataObject"] = Reply.Json(new { ID = id });
		}
	}
}
