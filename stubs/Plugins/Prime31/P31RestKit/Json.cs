// Stand-in for Prime31's P31RestKit MiniJSON Json (namespace P31RestKit.MiniJSON, which also declares P31RestKit; their importers name none of its types): MiniJSON's parse and serialize, handed on to the MiniJSON stand-in.
namespace P31RestKit.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return global::MiniJSON.Json.Serialize(obj);
		}
	}
}
