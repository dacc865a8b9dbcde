// Stand-in for the game's meta server: answers each request type the client sends (ProfileManager's and ServerDataManager's) from the players' state it keeps in memory and the data files it ships with. Login, profile, time and data files are here; the other request types are in the MetaServer.*.cs parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class MetaServer
	{
		// A request card (CardMessageMulti) as the client sends it.
		public class Request
		{
			public string Session;
			public int Nonce;
			public string[] Strs;
			public int[] Ints;
			public string[] UIDs;

			public string Str(int i)
			{
				return Strs[i];
			}

			public int Int(int i)
			{
				return Ints[i];
			}

			public string UID(int i)
			{
				return UIDs[i];
			}
		}

		private delegate void Handler(Request request, Player player, Reply reply);

		private readonly DataFiles data;
		private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
		private readonly Dictionary<string, Player> sessions = new Dictionary<string, Player>();
		private readonly Dictionary<string, Handler> handlers = new Dictionary<string, Handler>();
		private readonly HashSet<string> withoutPlayer = new HashSet<string> { "Connect", "Time", "DataFilesHashes", "DataFileRequest", "CreateProfile", "LogIn" };
		private readonly Random random = new Random();
		private Player loggedIn;
		private int nextID;

		public MetaServer(DataFiles data)
		{
			this.data = data;
			handlers["Connect"] = Connect;
			handlers["Time"] = (request, player, reply) => Time(reply);
			handlers["DataFilesHashes"] = DataFilesHashes;
			handlers["DataFileRequest"] = DataFileRequest;
			handlers["CreateProfile"] = CreateProfile;
			handlers["LogIn"] = LogIn;
			handlers["QueryGameCentre"] = (request, player, reply) => reply.Generic(ints: new[] { players.Values.Count(p => p.GameCentreID.Length > 0 && p.GameCentreID == request.Str(0) && p != player) });
			handlers["Profile"] = (request, player, reply) => SendProfile(player, reply);
			handlers["GetCards"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseCards, player.Cards);
			handlers["ProfileRename"] = (request, player, reply) => player.Profile.Name = request.Str(0);
			handlers["RegisterFB"] = (request, player, reply) => player.Profile.FaceBookID = request.Str(0);
			handlers["RedeemInvite"] = RedeemInvite;
			handlers["ProfilePeek"] = ProfilePeek;
			handlers["GetClientData2Q"] = (request, player, reply) => reply.Generic(player.ClientData);
			handlers["SetClientData2Q"] = (request, player, reply) => player.ClientData = request.Strs ?? new string[0];
			handlers["GetAnalyticDataQ"] = (request, player, reply) => reply.Generic(player.AnalyticData);
			handlers["SetAnalyticDataQ"] = (request, player, reply) => player.AnalyticData = request.Strs ?? new string[0];
			handlers["UseWeapon"] = (request, player, reply) => player.Profile.WeaponInternalID = player.Find(request.UID(0)).InternalID;
			handlers["UseBody"] = (request, player, reply) => player.Profile.BodyInternalID = player.Find(request.UID(0)).InternalID;
			handlers["UseBodyPart"] = UseParts;
			handlers["UseCraft"] = UseParts;
			handlers["SpendAttribute"] = SpendAttribute;
			handlers["CheckXPReward"] = CheckXPReward;
			AddMissionHandlers();
			AddPlotHandlers();
			AddSocialHandlers();
			AddShopHandlers();
			AddPvPHandlers();
		}

		// The reply JSON to the request type with its decoded request card (null when its HMAC did not match).
		public string Handle(string type, string requestJson)
		{
			Handler handler;
			if (requestJson == null)
			{
				return Reply.Error("Server refused:HMACs do not match");
			}
			if (!handlers.TryGetValue(type, out handler))
			{
				Console.WriteLine("GameServer: unknown request " + type);
				return Reply.Error("Server refused:Unknown request " + type);
			}
			JsonObject card = JsonNode.Parse(requestJson).AsObject();
			Request request = new Request
			{
				Session = (string)card["sessionID"],
				Nonce = (int)card["nonce"],
				Strs = card["strs"] == null ? null : card["strs"].AsArray().Select(n => (string)n).ToArray(),
				Ints = card["ints"] == null ? null : card["ints"].AsArray().Select(n => (int)n).ToArray(),
				UIDs = card["UIDs"] == null ? null : card["UIDs"].AsArray().Select(n => (string)n).ToArray(),
			};
			lock (this)
			{
				Player player = FindPlayer(request.Session);
				if (player == null && !withoutPlayer.Contains(type))
				{
					return Reply.Error("ProfileError4:Unknown session " + request.Session);
				}
				Reply reply = new Reply();
				// The client counts replies: each answers with the nonce after the request's.
				reply.Add(CardMessageResponseID.ResponseOpen)["nonce"] = request.Nonce + 1;
				if (player != null)
				{
					player.Changed.Clear();
					player.Removed.Clear();
				}
				loggedIn = null;
				try
				{
					handler(request, player, reply);
				}
				catch (MetaError e)
				{
					Console.WriteLine("GameServer: " + type + " refused: " + e.Message);
					return Reply.Error(e.Message);
				}
				catch (Exception e) when (e is IndexOutOfRangeException || e is NullReferenceException || e is FormatException || e is KeyNotFoundException)
				{
					return Reply.Error("Malformed data:" + type + " " + e.Message);
				}
				player = player ?? loggedIn;
				if (player != null)
				{
					reply.Data(CardMessageResponseID.ResponseProfile, player.Profile);
					SendChanges(player, reply);
				}
				return reply.Finish();
			}
		}

		private Player FindPlayer(string session)
		{
			Player player;
			if (session != null && (sessions.TryGetValue(session, out player) || players.TryGetValue(session, out player)))
			{
				return player;
			}
			return null;
		}

		private string NewID(string kind)
		{
			nextID++;
			return kind + nextID.ToString("x6") + random.Next(0x10000).ToString("x4");
		}

		private void SendChanges(Player player, Reply reply)
		{
			if (player.Changed.Count > 0)
			{
				reply.Data(CardMessageResponseID.ResponseCards, player.Changed);
			}
			foreach (string removed in player.Removed)
			{
				JsonObject id = new JsonObject();
				id["InternalID"] = removed;
				reply.Add(CardMessageResponseID.ResponseRemoveCard)["DataObject"] = id.ToJsonString();
			}
			player.Changed.Clear();
			player.Removed.Clear();
		}

		private void SendProfile(Player player, Reply reply)
		{
			player.Changed.Clear();
			reply.Data(CardMessageResponseID.ResponseCards, player.Cards);
			reply.Data(CardMessageResponseID.ResponsePlots, player.Plots.Values);
			reply.Data(CardMessageResponseID.ResponseMessages, player.Messages);
			reply.Data(CardMessageResponseID.ResponseRandomAbilities, RandomAbilities(player));
		}

		private void Time(Reply reply)
		{
			reply.Add(CardMessageResponseID.ResponseTime)["Time"] = ServerTime.Now();
		}

		private void Connect(Request request, Player player, Reply reply)
		{
			Time(reply);
			reply.Generic(dataObject: new Dictionary<string, object> { { "ScheduleDown", false }, { "DownDateTime", ServerTime.Empty }, { "UpDateTime", ServerTime.Empty } });
		}

		private void DataFilesHashes(Request request, Player player, Reply reply)
		{
			reply.Generic(data.Names.SelectMany(name => new[] { name, data.Hash(name) }).ToArray());
		}

		private void DataFileRequest(Request request, Player player, Reply reply)
		{
			string name = request.Str(0);
			if (!data.Has(name))
			{
				throw new MetaError("Data update:No data file " + name);
			}
			reply.Generic(new[] { name, data.Base85(name) });
		}

		// strs: client version, name (Base85), device, country, game centre ID[, provider]; ints: tweak version.
		private void CreateProfile(Request request, Player player, Reply reply)
		{
			player = NewPlayer(NewID("P"), NewID("S"), request);
			StartSession(player, request, reply, true);
		}

		// strs: client version, "", device, country, game centre ID[, provider]; ints: tweak version; UIDs: the profile's secret. The session is the profile ID.
		// The stand-in forgets players when it stops: a profile it does not know is made anew under the client's saved ID and secret.
		private void LogIn(Request request, Player player, Reply reply)
		{
			if (player == null)
			{
				player = NewPlayer(request.Session, request.UID(0), request);
			}
			else if (player.Secret != request.UID(0))
			{
				throw new MetaError("ProfileError4:Wrong secret");
			}
			if (request.Str(4).Length > 0)
			{
				player.GameCentreID = request.Str(4);
			}
			StartSession(player, request, reply, false);
		}

		// A new player with the starting health and cards of Data/Server/NewProfile.json.
		private Player NewPlayer(string profileID, string secret, Request request)
		{
			Player player = new Player { ProfileID = profileID, Secret = secret, GameCentreID = request.Str(4) };
			player.Profile.Name = request.Str(1);
			player.Profile.InviteID = NewID("I");
			JsonNode start = data.ReadServer("NewProfile.json");
			player.Profile.Health = (float)start["Health"];
			foreach (JsonNode reward in start["Rewards"].AsArray())
			{
				player.Give(data, (string)reward);
			}
			player.Profile.WeaponInternalID = player.Cards.First(c => c.ExternalID == data.ExternalID((string)start["Weapon"])).InternalID;
			players[player.ProfileID] = player;
			return player;
		}

		// Answers LogIn with session and analytics IDs, CreateProfile with profile ID, session, secret and analytics ID; both with the nonce the client counts from.
		private void StartSession(Player player, Request request, Reply reply, bool created)
		{
			if (player.SessionID != null)
			{
				sessions.Remove(player.SessionID);
			}
			player.SessionID = NewID("X");
			player.AnalID = player.AnalID ?? NewID("A");
			sessions[player.SessionID] = player;
			loggedIn = player;
			reply.Generic(created ? new[] { player.ProfileID, player.SessionID, player.Secret, player.AnalID } : new[] { player.SessionID, player.AnalID }, new[] { request.Nonce + 1 });
		}

		private void RedeemInvite(Request request, Player player, Reply reply)
		{
			Player inviter = players.Values.FirstOrDefault(p => p.Profile.InviteID == request.Str(0) && p != player);
			if (inviter == null || player.Profile.InviteUsed)
			{
				throw new MetaError("Server refused:Invite " + request.Str(0));
			}
			player.Profile.InviteUsed = true;
		}

		private void ProfilePeek(Request request, Player player, Reply reply)
		{
			Player other = FindPlayer(request.UID(0));
			if (other == null)
			{
				throw new MetaError("Server refused:No profile " + request.UID(0));
			}
			Cartel cartel = CartelOf(other);
			reply.Generic(dataObject: new Dictionary<string, object>
			{
				{ "Name", other.Profile.Name },
				{ "CartelUID", other.Profile.CartelUID },
				{ "FaceBookID", other.Profile.FaceBookID },
				{ "CartelName", cartel == null ? Reply.Base85(string.Empty) : cartel.Name },
				{ "Icon", cartel == null ? 0 : cartel.Icon },
				{ "Rank", cartel == null ? 0 : cartel.Members[other.ProfileID] },
				{ "BodyID", other.Profile.BodyInternalID },
				{ "IconLeaguePersonal", other.Profile.IconLeaguePersonal },
				{ "IconLeagueCartel", cartel == null ? 0 : cartel.IconLeagueCartel },
				{ "HaloPersonal", other.Profile.HaloPersonal },
				{ "HaloCartel", cartel == null ? ServerTime.Empty : cartel.HaloCartel },
				{ "Cards", other.Cards },
			});
		}

		// UIDs: the weapon or body card, then the parts it is made of, kept as the card's data.
		private void UseParts(Request request, Player player, Reply reply)
		{
			Player.Card card = player.Find(request.UID(0));
			foreach (string part in request.UIDs.Skip(1))
			{
				player.Find(part);
			}
			card.Data = request.UIDs.Skip(1).ToList();
			player.Changed.Add(card);
		}

		// ints: amount, attribute commodity: unspent attribute points become points of that attribute.
		private void SpendAttribute(Request request, Player player, Reply reply)
		{
			if (request.Int(0) <= 0 || request.Int(1) <= Player.AttributeAny || request.Int(1) > Player.AttributeAny + 5)
			{
				throw new MetaError("Malformed data:SpendAttribute");
			}
			player.AddCommodity(Player.AttributeAny, -request.Int(0));
			player.AddCommodity(request.Int(1), request.Int(0));
		}

		// Gives the promotion rewards of every level reached by XP since the last one rewarded.
		private void CheckXPReward(Request request, Player player, Reply reply)
		{
			int xp = player.Commodity(Player.XP);
			List<JsonNode> levels = data.Read("PromotionRewards.JSON").AsArray().Where(l => (int)l["neededXP"] <= xp && (int)l["level"] > player.Profile.LastXPReward).OrderBy(l => (int)l["neededXP"]).ToList();
			player.CheckGive(data, levels.SelectMany(l => l["rewards"].AsArray().Select(r => (string)r)));
			foreach (JsonNode level in levels)
			{
				player.Profile.LastXPReward = (int)level["level"];
				foreach (JsonNode reward in level["rewards"].AsArray())
				{
					player.Give(data, (string)reward);
				}
			}
		}
	}
}
