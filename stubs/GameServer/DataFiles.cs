// Stand-in for the game's meta server: the data files the client asks for (the *.JSON files of the Data folder, packed with LZ4Ash as the client stores them, hashed as ServerDataManager.GetD5 hashes them) and the server's own tables in Data/Server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using ZALVATIA;

namespace GameServer
{
	public class DataFiles
	{
		private readonly Dictionary<string, byte[]> packed = new Dictionary<string, byte[]>();
		private readonly Dictionary<string, string> hashes = new Dictionary<string, string>();
		private readonly Dictionary<string, int> externalIDs = new Dictionary<string, int>();
		private readonly string folder;

		public DataFiles(string folder)
		{
			this.folder = folder;
			foreach (string path in Directory.GetFiles(folder, "*.JSON"))
			{
				byte[] text = File.ReadAllBytes(path);
				byte[] data = null;
				LZ4Ash.Pack(ref text, ref data);
				string name = Path.GetFileName(path);
				packed[name] = data;
				hashes[name] = Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

				// Every card definition list (friendlyID and externalID) names the cards that reward strings give.
				JsonArray definitions = JsonNode.Parse(text) as JsonArray;
				if (definitions == null)
				{
					continue;
				}
				foreach (JsonNode definition in definitions)
				{
					JsonObject fields = definition as JsonObject;
					if (fields != null && fields["friendlyID"] != null && fields["externalID"] != null)
					{
						externalIDs[(string)fields["friendlyID"]] = (int)fields["externalID"];
					}
				}
			}
		}

		public IEnumerable<string> Names
		{
			get { return packed.Keys; }
		}

		public string Hash(string name)
		{
			return hashes[name];
		}

		public bool Has(string name)
		{
			return packed.ContainsKey(name);
		}

		// The packed file as DataFileRequest sends it.
		public string Base85(string name)
		{
			return Encoding.ASCII.GetString(ZALVATIA.Base85.Encode(packed[name]));
		}

		public JsonNode Read(string name)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name)));
		}

		// The server's own table Data/Server/<name>.
		public JsonNode ReadServer(string name)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "Server", name)));
		}

		public int ExternalID(string friendlyID)
		{
			int id;
			if (!externalIDs.TryGetValue(friendlyID, out id))
			{
				throw new MetaError("Unknown card " + friendlyID);
			}
			return id;
		}
	}
}
