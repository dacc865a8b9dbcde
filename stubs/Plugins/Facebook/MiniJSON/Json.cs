// Stand-in for the Facebook SDK's Facebook.MiniJSON.Json (MenuMode_Invite reads FB results with it): MiniJSON's parse, handed on to the MiniJSON stand-in.
namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}
	}
}
