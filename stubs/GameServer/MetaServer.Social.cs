// Stand-in for the game's meta server: what players share: cartels, their members and chat, the global chat room, the post box and the leaderboards.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GameServer
{
	public partial class MetaServer
	{
		private const string GlobalRoom = "GlobalRoom";
		private const int Member = 0, Elder = 1, Leader = 2, Banished = 3;
		private const int CartelChat = 1, GlobalChat = 3, CartelJoinRequest = 4, CartelRequestCards = 5;
		private const int MsgTypeText = 0, MsgTypeCard = 1, MsgTypeCartelInvite = 2, MsgTypeCartelJoinAccept = 3, MsgTypeCartelJoinDeny = 4, MsgTypeNewCard = 9;

		// A cartel as MetaCartel (Name and Motto Base85), with its members' ranks and its chat.
		public class Cartel
		{
			public string InternalID;
			public string Name;
			public string Motto;
			public int Icon;
			public int Access;
			public int NumMembers;
			public int Score;
			public int Trophies;
			public int MinLevel;
			public int MinTrophies;
			public int MaxVIPToken;
			public int IconLeagueCartel;
			public string HaloCartel = ServerTime.Empty;
			[JsonIgnore] public Dictionary<string, int> Members = new Dictionary<string, int>();
			[JsonIgnore] public List<ChatMessage> Chat = new List<ChatMessage>();
		}

		// A chat line as MetaChatMessage: Strs (Base85) are name, text, profile ID, rank, then what else the line carries.
		public class ChatMessage
		{
			public string InternalID;
			public string TimeStamp = ServerTime.Now();
			public int MsgType;
			public string[] Strs;
			public string[] Recip = new string[0];
			public string Name;
			public string ProfileID;
			public int Rank;
			public int XP;
		}

		private readonly Dictionary<string, Cartel> cartels = new Dictionary<string, Cartel>();
		private readonly List<ChatMessage> globalChat = new List<ChatMessage>();
		private readonly List<Player.Message> globalPost = new List<Player.Message>();

		private void AddSocialHandlers()
		{
			handlers["CreateCartel"] = CreateCartel;
			handlers["CreateCartel2"] = CreateCartel;
			handlers["ChangeCartelDetails"] = ChangeCartelDetails;
			handlers["ChangeCartelDetails2"] = ChangeCartelDetails;
			handlers["RandomCartels"] = (request, player, reply) => SendCartels(reply, cartels.Values.OrderBy(c => random.Next()).Take(request.Int(0)));
			handlers["CartelSearch2"] = (request, player, reply) => SendCartels(reply, cartels.Values.Where(c => Reply.FromBase85(c.Name).IndexOf(Reply.FromBase85(request.Str(0)), StringComparison.OrdinalIgnoreCase) >= 0).Take(request.Int(0)));
			handlers["LeaveCartel"] = (request, player, reply) => { Leave(player); SendCartel(reply, null); };
			handlers["JoinCartel"] = JoinCartel;
			handlers["CartelChatRequestJoin"] = RequestJoin;
			handlers["CartelDataQ"] = (request, player, reply) => SendCartel(reply, request.UIDs == null ? CartelOf(player) : FindCartel(request.UID(0)));
			handlers["CartelMembers"] = (request, player, reply) => reply.Add(CardMessageResponseID.ResponseCartelMembers)["Members"] = JsonSerializer.SerializeToNode(Members(FindCartel(request.UID(0))));
			handlers["CartelMemberQ"] = (request, player, reply) => reply.Generic(dataObject: MemberOf(player));
			handlers["CartelMemberUpdate"] = (request, player, reply) => reply.Generic(dataObject: MemberOf(player));
			handlers["ChangeCartelMemberRank"] = ChangeRank;
			handlers["CartelInviteMember"] = InviteMember;
			handlers["CartelActionRequest"] = ActionJoinRequest;
			handlers["CartelRequestCards"] = RequestCards;
			handlers["CartelFillCardRequest"] = FillCardRequest;

			handlers["ChatFindChatRoom"] = (request, player, reply) => reply.Generic(new[] { GlobalRoom });
			handlers["ChatPut"] = (request, player, reply) => Say(player, Room(player, request.UID(0)), GlobalChat, request.Strs);
			handlers["ChatPut2"] = (request, player, reply) => Say(player, Room(player, request.UID(0)), GlobalChat, request.Strs);
			handlers["ChatGetN"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseChatMessage, Last(Room(player, request.UID(0)), request.Int(0)));
			handlers["ChatGetFrom"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseChatMessage, Since(Room(player, request.UID(0)), request.Str(0)));
			handlers["ChatGetAllQ"] = (request, player, reply) => SendAll(reply, Room(player, request.UID(0)), request.Str(0), request.Int(0));
			handlers["CartelChatPut"] = (request, player, reply) => Say(player, OwnCartel(player).Chat, CartelChat, request.Strs);
			handlers["CartelChatPut2"] = (request, player, reply) => Say(player, OwnCartel(player).Chat, CartelChat, request.Strs);
			handlers["CartelChatGet"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseChatMessage, Last(OwnCartel(player).Chat, request.Int(0)));
			handlers["CartelChatGetFrom"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseChatMessage, Since(OwnCartel(player).Chat, request.Str(0)));
			handlers["CartelChatGetAllQ"] = (request, player, reply) => SendAll(reply, OwnCartel(player).Chat, request.Str(0), request.Int(0));
			handlers["CartelChatGetItems"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseChatMessage, OwnCartel(player).Chat.Where(m => request.UIDs.Contains(m.InternalID)).ToList());

			handlers["PostBox"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseMessages, player.Messages);
			handlers["GlobalPostBoxQ"] = (request, player, reply) => reply.Data(CardMessageResponseID.ResponseMessages, globalPost);
			handlers["PostBoxNumQ"] = (request, player, reply) => reply.Generic(ints: new[] { player.Messages.Count(m => m.OpenedDate == ServerTime.Empty) });
			handlers["ActionPost"] = (request, player, reply) => { List<Player.Message> posts = Posts(player, request); player.CheckGive(data, posts.Where(m => m.MsgType == MsgTypeCard || m.MsgType == MsgTypeNewCard).Select(m => m.Strs[2])); foreach (Player.Message message in posts) { ActionPost(player, message); player.Messages.Remove(message); } };
			handlers["DismissPost"] = (request, player, reply) => { foreach (Player.Message message in Posts(player, request)) { player.Messages.Remove(message); } };
			handlers["ReadPost"] = (request, player, reply) => { foreach (Player.Message message in Posts(player, request)) { message.OpenedDate = ServerTime.Now(); } };
			handlers["DebugAddPost"] = (request, player, reply) => Post(player, request.Int(0) != 0 ? MsgTypeCard : MsgTypeText, request.Int(1) != 0, request.Strs);

			handlers["PersonalLBQ"] = (request, player, reply) => reply.Generic(dataObject: Board(player, p => p.Commodity(Player.Trophies)));
			handlers["RankLBQ"] = (request, player, reply) => reply.Generic(dataObject: Board(player, p => p.Commodity(Player.XP)));
			handlers["PersonalLQ"] = (request, player, reply) => reply.Generic(dataObject: new Dictionary<string, object> { { "LeagueIndex", player.Profile.IconLeaguePersonal }, { "Members", players.Values.Select(Slot).ToList() } });
			handlers["PersonalCTQ"] = PersonalCTQ;
			handlers["CartelLQ"] = (request, player, reply) => reply.Generic(dataObject: new Dictionary<string, object> { { "LeagueIndex", CartelOf(player) == null ? 0 : CartelOf(player).IconLeagueCartel }, { "Members", cartels.Values.Select(CartelSlot).ToList() } });
			handlers["DebugPutAllLBAndLeague"] = (request, player, reply) => { };
		}

		private Cartel FindCartel(string id)
		{
			Cartel cartel;
			return id != null && cartels.TryGetValue(id, out cartel) ? cartel : null;
		}

		private Cartel CartelOf(Player player)
		{
			return FindCartel(player.Profile.CartelUID);
		}

		private Cartel OwnCartel(Player player)
		{
			Cartel cartel = CartelOf(player);
			if (cartel == null)
			{
				throw new MetaError("Kicked from cartel:Not in a cartel");
			}
			return cartel;
		}

		private Cartel Refresh(Cartel cartel)
		{
			List<Player> members = cartel.Members.Keys.Select(id => players[id]).ToList();
			cartel.NumMembers = members.Count;
			cartel.Trophies = members.Sum(p => p.Commodity(Player.Trophies));
			cartel.Score = members.Sum(p => p.Commodity(Player.XP));
			cartel.MaxVIPToken = members.Count == 0 ? 0 : members.Max(p => p.Commodity(Player.VIPToken));
			return cartel;
		}

		private void SendCartel(Reply reply, Cartel cartel)
		{
			reply.Add(CardMessageResponseID.ResponseCartel)["CartelData"] = cartel == null ? null : JsonSerializer.SerializeToNode(Refresh(cartel), new JsonSerializerOptions { IncludeFields = true });
		}

		private void SendCartels(Reply reply, IEnumerable<Cartel> found)
		{
			reply.Add(CardMessageResponseID.ResponseCartelOverview)["Cartels"] = JsonSerializer.SerializeToNode(found.Select(Refresh).ToList(), new JsonSerializerOptions { IncludeFields = true });
		}

		// strs: name, motto (Base85); ints: icon, access, minimum level (CreateCartel) or trophies (CreateCartel2).
		private void CreateCartel(Request request, Player player, Reply reply)
		{
			if (CartelOf(player) != null || cartels.Values.Any(c => c.Name == request.Str(0)))
			{
				throw new MetaError("Server refused:Cartel " + Reply.FromBase85(request.Str(0)));
			}
			Cartel cartel = new Cartel { InternalID = NewID("C"), Name = request.Str(0) };
			cartels[cartel.InternalID] = cartel;
			Details(cartel, request);
			Join(player, cartel, Leader);
			SendCartel(reply, cartel);
		}

		private void Details(Cartel cartel, Request request)
		{
			cartel.Motto = request.Strs[request.Strs.Length - 1];
			cartel.Icon = request.Int(0);
			cartel.Access = request.Int(1);
			cartel.MinLevel = request.Int(2);
			cartel.MinTrophies = request.Int(2);
		}

		private void ChangeCartelDetails(Request request, Player player, Reply reply)
		{
			Cartel cartel = OwnCartel(player);
			if (cartel.Members[player.ProfileID] == Member)
			{
				throw new MetaError("Server refused:Rank");
			}
			Details(cartel, request);
			SendCartel(reply, cartel);
		}

		private void Join(Player player, Cartel cartel, int rank)
		{
			Leave(player);
			cartel.Members[player.ProfileID] = rank;
			player.Profile.CartelUID = cartel.InternalID;
			player.Profile.ReqCartelMsg = string.Empty;
		}

		private void Leave(Player player)
		{
			Cartel cartel = CartelOf(player);
			player.Profile.CartelUID = string.Empty;
			if (cartel == null)
			{
				return;
			}
			cartel.Members.Remove(player.ProfileID);
			if (cartel.Members.Count == 0)
			{
				cartels.Remove(cartel.InternalID);
			}
			else if (!cartel.Members.ContainsValue(Leader))
			{
				cartel.Members[cartel.Members.Keys.First()] = Leader;
			}
		}

		private Cartel Joinable(Player player, string id)
		{
			Cartel cartel = FindCartel(id);
			if (cartel == null || player.Commodity(Player.Trophies) < cartel.MinTrophies)
			{
				throw new MetaError("Server refused:Cartel " + id);
			}
			return cartel;
		}

		private void JoinCartel(Request request, Player player, Reply reply)
		{
			Cartel cartel = Joinable(player, request.UID(0));
			if (cartel.Access != 0)
			{
				throw new MetaError("Server refused:Cartel is invite only");
			}
			Join(player, cartel, Member);
			SendCartel(reply, cartel);
		}

		// UIDs: cartel; strs: message (Base85): a join request line in the cartel's chat.
		private void RequestJoin(Request request, Player player, Reply reply)
		{
			Cartel cartel = Joinable(player, request.UID(0));
			player.Profile.ReqCartelMsg = Say(player, cartel.Chat, CartelJoinRequest, request.Strs).InternalID;
		}

		private object MemberOf(Player player)
		{
			Cartel cartel = OwnCartel(player);
			return Members(cartel).First(m => (string)m["ProfileID"] == player.ProfileID);
		}

		private List<Dictionary<string, object>> Members(Cartel cartel)
		{
			if (cartel == null)
			{
				throw new MetaError("Server refused:No cartel");
			}
			return cartel.Members.Select(m =>
			{
				Player p = players[m.Key];
				return new Dictionary<string, object>
				{
					{ "Name", p.Profile.Name }, { "Rank", m.Value }, { "XP", p.Commodity(Player.XP) }, { "Respect", 0 },
					{ "InternalID", p.ProfileID }, { "ProfileID", p.ProfileID }, { "FaceBookID", p.Profile.FaceBookID },
					{ "VIPTokens", p.Commodity(Player.VIPToken) }, { "HeadExternalID", 0 }, { "Trophies", p.Commodity(Player.Trophies) },
					{ "IconLeaguePersonal", p.Profile.IconLeaguePersonal }, { "HaloPersonal", p.Profile.HaloPersonal }, { "LastActive", ServerTime.Now() },
				};
			}).ToList();
		}

		// UIDs: member; ints: rank. Leaders and elders rank those below them; banished members leave.
		private void ChangeRank(Request request, Player player, Reply reply)
		{
			Cartel cartel = OwnCartel(player);
			int rank;
			if (!cartel.Members.TryGetValue(request.UID(0), out rank) || cartel.Members[player.ProfileID] <= rank || cartel.Members[player.ProfileID] < request.Int(0))
			{
				throw new MetaError("Server refused:Rank");
			}
			if (request.Int(0) == Banished)
			{
				Leave(players[request.UID(0)]);
			}
			else
			{
				cartel.Members[request.UID(0)] = request.Int(0);
			}
			reply.Add(CardMessageResponseID.ResponseCartelMembers)["Members"] = JsonSerializer.SerializeToNode(Members(cartel));
		}

		// UIDs: profile; strs: message (Base85): a cartel invite in that player's post box (Strs: cartel name, message, cartel ID).
		private void InviteMember(Request request, Player player, Reply reply)
		{
			Cartel cartel = OwnCartel(player);
			Player invited = FindPlayer(request.UID(0));
			if (invited == null)
			{
				throw new MetaError("Server refused:No profile " + request.UID(0));
			}
			Post(invited, MsgTypeCartelInvite, false, new[] { cartel.Name, request.Str(0), Reply.Base85(cartel.InternalID) });
		}

		// UIDs: the join request line; ints: accept.
		private void ActionJoinRequest(Request request, Player player, Reply reply)
		{
			Cartel cartel = OwnCartel(player);
			ChatMessage line = cartel.Chat.FirstOrDefault(m => m.InternalID == request.UID(0) && m.MsgType == CartelJoinRequest);
			if (line == null || cartel.Members[player.ProfileID] == Member)
			{
				throw new MetaError("Server refused:No request " + request.UID(0));
			}
			Player asking = players[line.ProfileID];
			cartel.Chat.Remove(line);
			if (request.Int(0) != 0)
			{
				Join(asking, cartel, Member);
			}
			Post(asking, request.Int(0) != 0 ? MsgTypeCartelJoinAccept : MsgTypeCartelJoinDeny, false, new[] { cartel.Name, Reply.Base85(string.Empty), Reply.Base85(asking.ProfileID) });
			reply.Add(CardMessageResponseID.ResponseCartelMembers)["Members"] = JsonSerializer.SerializeToNode(Members(cartel));
		}

		// strs: the friendly IDs asked for: a request line in the cartel's chat (its Strs after the rank), answered with its ID.
		private void RequestCards(Request request, Player player, Reply reply)
		{
			ChatMessage line = Say(player, OwnCartel(player).Chat, CartelRequestCards, new string[0]);
			line.Strs = line.Strs.Concat(request.Strs.Select(Reply.Base85)).ToArray();
			reply.Generic(new[] { line.InternalID });
		}

		// UIDs: the request line; ints: which card of it: moves that card from this player to the one who asked.
		private void FillCardRequest(Request request, Player player, Reply reply)
		{
			ChatMessage line = OwnCartel(player).Chat.FirstOrDefault(m => m.InternalID == request.UID(0) && m.MsgType == CartelRequestCards);
			int index = 4 + request.Int(0);
			if (line == null || index >= line.Strs.Length || line.Strs[index].Length == 0 || line.ProfileID == player.ProfileID)
			{
				throw new MetaError("Server refused:No card request " + request.UID(0));
			}
			string card = Reply.FromBase85(line.Strs[index]);
			players[line.ProfileID].CheckGive(data, new[] { card });
			player.Give(data, card, -1);
			players[line.ProfileID].Give(data, card);
			players[line.ProfileID].Changed.Clear();
			line.Strs[index] = string.Empty;
		}

		private List<ChatMessage> Room(Player player, string room)
		{
			if (room == GlobalRoom)
			{
				return globalChat;
			}
			Cartel cartel = FindCartel(room);
			if (cartel == null || !cartel.Members.ContainsKey(player.ProfileID))
			{
				throw new MetaError("Room deleted:" + room);
			}
			return cartel.Chat;
		}

		private ChatMessage Say(Player player, List<ChatMessage> chat, int type, string[] strs)
		{
			Cartel cartel = CartelOf(player);
			int rank = cartel == null || !cartel.Members.ContainsKey(player.ProfileID) ? 0 : cartel.Members[player.ProfileID];
			ChatMessage line = new ChatMessage { InternalID = NewID("M"), MsgType = type, Name = player.Profile.Name, ProfileID = player.ProfileID, Rank = rank, XP = player.Commodity(Player.XP) };
			line.Strs = new[] { player.Profile.Name, strs.Length > 0 ? strs[0] : Reply.Base85(string.Empty), Reply.Base85(player.ProfileID), Reply.Base85(rank.ToString()) }.Concat(strs.Skip(1)).ToArray();
			chat.Add(line);
			return line;
		}

		private static List<ChatMessage> Last(List<ChatMessage> chat, int count)
		{
			return chat.Skip(Math.Max(0, chat.Count - count)).ToList();
		}

		// ServerTime.SendString: "yyyy-MM-dd hh:mm AM".
		private static List<ChatMessage> Since(List<ChatMessage> chat, string from)
		{
			DateTime time = DateTime.ParseExact(from, "yyyy-MM-dd hh:mm tt", CultureInfo.InvariantCulture);
			return chat.Where(m => ServerTime.Parse(m.TimeStamp) >= time).ToList();
		}

		// MetaChatMessageAll: an empty Hash when the client's copy (its hash) is current.
		private static void SendAll(Reply reply, List<ChatMessage> chat, string hash, int count)
		{
			string current = chat.Count + ":" + (chat.Count == 0 ? string.Empty : chat[chat.Count - 1].InternalID);
			bool same = current == hash;
			reply.Generic(dataObject: new Dictionary<string, object> { { "Hash", same ? string.Empty : current }, { "Messages", same ? new List<ChatMessage>() : Last(chat, count) } });
		}

		private static List<Player.Message> Posts(Player player, Request request)
		{
			return request.UIDs.Select(id => player.Messages.FirstOrDefault(m => m.InternalID == id) ?? throw new MetaError("Malformed data:No post " + id)).ToList();
		}

		private void Post(Player player, int type, bool autoAction, string[] strs)
		{
			player.Messages.Add(new Player.Message { InternalID = player.NewID(), MsgType = type, AutoAction = autoAction, Strs = strs });
		}

		// A card post gives the card its third string names (title, body, friendly ID); a cartel invite joins that cartel.
		private void ActionPost(Player player, Player.Message message)
		{
			if (message.MsgType == MsgTypeCard || message.MsgType == MsgTypeNewCard)
			{
				player.Give(data, message.Strs[2]);
			}
			else if (message.MsgType == MsgTypeCartelInvite && FindCartel(Reply.FromBase85(message.Strs[2])) != null)
			{
				Join(player, FindCartel(Reply.FromBase85(message.Strs[2])), Member);
			}
		}

		private Dictionary<string, object> Slot(Player p)
		{
			Cartel cartel = CartelOf(p);
			return new Dictionary<string, object>
			{
				{ "HeadExternalID", 0 }, { "Name", p.Profile.Name }, { "CartelName", cartel == null ? Reply.Base85(string.Empty) : cartel.Name },
				{ "FaceBookID", p.Profile.FaceBookID }, { "XP", p.Commodity(Player.XP) }, { "VIPTokens", p.Commodity(Player.VIPToken) },
				{ "Trophies", p.Commodity(Player.Trophies) }, { "CartelID", p.Profile.CartelUID }, { "CartelIcon", cartel == null ? 0 : cartel.Icon },
				{ "ProfileID", p.ProfileID }, { "HaloPersonal", p.Profile.HaloPersonal }, { "IconLeaguePersonal", p.Profile.IconLeaguePersonal },
				{ "IconLeagueCartel", cartel == null ? 0 : cartel.IconLeagueCartel },
			};
		}

		private Dictionary<string, object> CartelSlot(Cartel c)
		{
			Refresh(c);
			return new Dictionary<string, object>
			{
				{ "CartelName", c.Name }, { "Trophies", c.Trophies }, { "HaloCartel", c.HaloCartel }, { "CartelKey", c.InternalID }, { "CartelIcon", c.Icon },
				{ "IconLeagueCartel", c.IconLeagueCartel }, { "XP", c.Score }, { "VIPTokens", c.MaxVIPToken }, { "NumMembers", c.NumMembers },
			};
		}

		// MetaPersonalLB: the top 50 by the score and the 20 around the player.
		private Dictionary<string, object> Board(Player player, Func<Player, int> score)
		{
			List<Player> ranked = players.Values.OrderByDescending(score).ToList();
			int position = ranked.IndexOf(player);
			return new Dictionary<string, object>
			{
				{ "OurPosition", position + 1 },
				{ "Top50", ranked.Take(50).Select(Slot).ToList() },
				{ "AroundUs", ranked.Skip(Math.Max(0, position - 10)).Take(20).Select(Slot).ToList() },
			};
		}

		private void PersonalCTQ(Request request, Player player, Reply reply)
		{
			List<Cartel> ranked = cartels.Values.Select(Refresh).OrderByDescending(c => c.Trophies).ToList();
			int position = ranked.IndexOf(CartelOf(player));
			reply.Generic(dataObject: new Dictionary<string, object>
			{
				{ "OurPosition", position + 1 },
				{ "Top50", ranked.Take(50).Select(CartelSlot).ToList() },
				{ "AroundUs", ranked.Skip(Math.Max(0, position - 10)).Take(20).Select(CartelSlot).ToList() },
			});
		}
	}
}
