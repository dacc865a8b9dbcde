// Stand-in for the game's meta server: mission stages (their spreadsheets in Data/Server/Stages.json by mission type, the missions in BuiltMissionsGlobal.JSON), playing and ending them, their boxes, damage and results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class MetaServer
	{
		private void AddMissionHandlers()
		{
			handlers["StagesDataQ"] = (request, player, reply) => reply.Generic(dataObject: Stages(player, request.Str(0)));
			handlers["PlayStage"] = PlayStage;
			handlers["PlayStageStartQ"] = (request, player, reply) => player.CurrentStage();
			handlers["EndStage"] = EndStage;
			handlers["BoxStatuses"] = BoxStatuses;
			handlers["RequestTakeBox"] = TakeBox;
			handlers["RegisterDamage"] = (request, player, reply) => player.CurrentStage().TotalDamage += request.Int(0);
			handlers["TotalDamageQ"] = (request, player, reply) => reply.Generic(ints: new[] { Stages(player, request.Str(0))[request.Int(0)].TotalDamage });
			handlers["PendingStageResults"] = (request, player, reply) => reply.Generic(dataObject: player.Results.Select(r => new Player.StageResult { UID = r.UID, TotalDamage = r.TotalDamage }).ToList());
			handlers["StageResults"] = (request, player, reply) => reply.Generic(dataObject: Result(player, request.Str(0)));
			handlers["CloseResults"] = (request, player, reply) => player.Results.Remove(Result(player, request.Str(0)));
			handlers["AbilityRandomShuffle"] = AbilityRandomShuffle;
			handlers["DebugRemoveAllMissionStats"] = (request, player, reply) => { player.Missions.Clear(); player.Results.Clear(); };
			handlers["DebugMissionCheat"] = (request, player, reply) => player.MissionCheat = request.Int(0) != 0;
		}

		// The player's record of each stage of the mission, made from the mission type's stage spreadsheets on first use.
		private List<Player.Stage> Stages(Player player, string missionUID)
		{
			List<Player.Stage> stages;
			if (player.Missions.TryGetValue(missionUID, out stages))
			{
				return stages;
			}
			JsonNode mission = data.Read("BuiltMissionsGlobal.JSON").AsArray().FirstOrDefault(m => (string)m["UID"] == missionUID);
			JsonNode spreadsheets = mission == null ? null : data.ReadServer("Stages.json")[(string)mission["MissionType"]];
			if (spreadsheets == null)
			{
				throw new MetaError("Malformed data:No mission " + missionUID);
			}
			stages = spreadsheets.AsArray().Select(s => new Player.Stage { StageSS = Reply.Base85(s.ToJsonString()) }).ToList();
			player.Missions[missionUID] = stages;
			return stages;
		}

		private static JsonNode Spreadsheet(Player.Stage stage)
		{
			return JsonNode.Parse(Reply.FromBase85(stage.StageSS));
		}

		private static int Number(JsonNode node, string name)
		{
			return node[name] == null ? 0 : (int)node[name];
		}

		private static IEnumerable<string> Strings(JsonNode node, string name)
		{
			return node[name] == null ? new string[0] : node[name].AsArray().Select(n => (string)n);
		}

		// strs: mission UID; ints: stage index. Takes the stage's entry cost and answers a MetaProceedPlayStage.
		private void PlayStage(Request request, Player player, Reply reply)
		{
			Player.Stage stage = Stages(player, request.Str(0))[request.Int(0)];
			JsonNode sheet = Spreadsheet(stage);
			bool goodToGo = player.MissionCheat || Number(sheet, "playCap") == 0 || stage.Played < Number(sheet, "playCap");
			if (goodToGo && !player.MissionCheat)
			{
				player.GiveAll(data, Strings(sheet, "entryConsume"), -1);
			}
			if (goodToGo)
			{
				player.PlayMission = request.Str(0);
				player.PlayStage = request.Int(0);
				player.Attacking = null;
				stage.TakenBoxes.Clear();
			}
			reply.Generic(dataObject: new Dictionary<string, object>
			{
				{ "GoodToGo", goodToGo },
				{ "CashCap", Number(sheet, "cashCap") },
				{ "BoxCap", Number(sheet, "boxCap") },
				{ "TotalDamage", stage.TotalDamage },
				{ "ShuffleCost", 0 },
				{ "PvPCards", new Player.Card[0] },
				{ "PvPMaxStage", 0 },
			});
		}

		// strs: data validation; ints: won, score, cash picked up, health lost, finish reason.
		private void EndStage(Request request, Player player, Reply reply)
		{
			Player.Stage stage = player.CurrentStage();
			JsonNode sheet = Spreadsheet(stage);
			bool won = request.Int(0) != 0;
			int cashCap = Number(sheet, "cashCap");
			string[] rewards = won ? Strings(sheet, stage.Completed ? "replayRewards" : "rewards").ToArray() : new string[0];
			player.CheckGive(data, rewards);
			player.AddCommodity(Player.Cash, cashCap > 0 ? Math.Min(request.Int(2), cashCap) : request.Int(2));
			stage.Played++;
			player.Profile.Health = Math.Max(0, player.Profile.Health - request.Int(3));
			player.Profile.LastHealthUpdate = ServerTime.Now();
			if (won)
			{
				foreach (string reward in rewards)
				{
					player.Give(data, reward);
				}
				stage.Won++;
				stage.Score = Math.Max(stage.Score, request.Int(1));
				stage.Completed = true;
			}
			string uid = player.PlayMission + ":" + player.PlayStage;
			player.Results.RemoveAll(r => r.UID == uid);
			player.Results.Add(new Player.StageResult { UID = uid, StageSS = stage.StageSS, TotalDamage = stage.TotalDamage });
			reply.Generic(dataObject: stage);
		}

		private static Player.StageResult Result(Player player, string uid)
		{
			Player.StageResult result = player.Results.FirstOrDefault(r => r.UID == uid);
			if (result == null)
			{
				throw new MetaError("Malformed data:No results " + uid);
			}
			return result;
		}

		private void BoxStatuses(Request request, Player player, Reply reply)
		{
			Player.Stage stage = Stages(player, request.Str(0))[request.Int(0)];
			int boxes = Number(Spreadsheet(stage), "boxCap");
			reply.Generic(dataObject: Enumerable.Range(0, boxes).Select(i => new Dictionary<string, object> { { "ID", i }, { "Requested", stage.TakenBoxes.Contains(i) }, { "Taken", stage.TakenBoxes.Contains(i) } }).ToList());
		}

		// ints: box ID. Gives one of the stage's box rewards (boxRewards, comma separated) and answers it.
		private void TakeBox(Request request, Player player, Reply reply)
		{
			Player.Stage stage = player.CurrentStage();
			JsonNode sheet = Spreadsheet(stage);
			string[] rewards = ((string)sheet["boxRewards"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
			if (rewards.Length == 0 || stage.TakenBoxes.Contains(request.Int(0)) || stage.TakenBoxes.Count >= Number(sheet, "boxCap"))
			{
				throw new MetaError("Server refused:No box " + request.Int(0));
			}
			string reward = rewards[random.Next(rewards.Length)].Trim();
			player.Give(data, reward);
			stage.TakenBoxes.Add(request.Int(0));
			reply.Generic(new[] { reward });
		}

		// The ability cards a mission starts with (the job screen's and the level's skill button's): three of the player's, at random.
		private List<string> RandomAbilities(Player player)
		{
			HashSet<int> abilities = new HashSet<int>(data.Read("HeistAbilityCards.JSON").AsArray().Select(c => (int)c["externalID"]));
			return player.Cards.Where(c => abilities.Contains(c.ExternalID)).OrderBy(c => random.Next()).Take(3).Select(c => c.InternalID).ToList();
		}

		// UIDs: the ability cards to shuffle; answers them in a new order.
		private void AbilityRandomShuffle(Request request, Player player, Reply reply)
		{
			foreach (string id in request.UIDs)
			{
				player.Find(id);
			}
			reply.Data(CardMessageResponseID.ResponseRandomAbilities, request.UIDs.OrderBy(id => random.Next()).ToList());
		}
	}
}
