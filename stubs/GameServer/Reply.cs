// Stand-in for the game's meta server: a reply as the client reads it, a JSON array of cards each with its "CID" (CardMessageResponseID), ending with ResponseFinished, or a lone ResponseError card.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Reply
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

		private readonly JsonArray cards = new JsonArray();

		public static string Json(object value)
		{
			return JsonSerializer.Serialize(value, Options);
		}

		public static string Error(string message)
		{
			JsonObject card = new JsonObject();
			card["CID"] = (int)CardMessageResponseID.ResponseError;
			card["Str"] = Base85(message);
			return new JsonArray(card).ToJsonString();
		}

		public static string Base85(string text)
		{
			return Encoding.ASCII.GetString(ZALVATIA.Base85.Encode(Encoding.UTF8.GetBytes(text)));
		}

		public static string FromBase85(string text)
		{
			return Encoding.UTF8.GetString(ZALVATIA.Base85.Decode(Encoding.ASCII.GetBytes(text)));
		}

		public JsonObject Add(CardMessageResponseID id)
		{
			JsonObject card = new JsonObject();
			card["CID"] = (int)id;
			cards.Add(card);
			return card;
		}

		// A card whose "DataObject" is the JSON text of value, as HandleMessages and the request handlers read it.
		public void Data(CardMessageResponseID id, object value)
		{
			Add(id)["DataObject"] = Json(value);
		}

		// A CardMessageResponseGeneric (Strs, Ints, UIDs), with a DataObject where the handler reads one.
		public void Generic(string[] strs = null, int[] ints = null, string[] uids = null, object dataObject = null)
		{
			JsonObject card = Add(CardMessageResponseID.ResponseGeneric);
			card["Strs"] = JsonSerializer.SerializeToNode(strs ?? new string[0]);
			card["Ints"] = JsonSerializer.SerializeToNode(ints ?? new int[0]);
			card["UIDs"] = JsonSerializer.SerializeToNode(uids ?? new string[0]);
			if (dataObject != null)
			{
				card["DataObject"] = Json(dataObject);
			}
		}

		public string Finish()
		{
			Add(CardMessageResponseID.ResponseFinished);
			return cards.ToJsonString();
		}
	}
}
