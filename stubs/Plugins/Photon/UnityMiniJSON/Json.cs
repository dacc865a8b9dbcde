// Stand-in for Photon's Exitgames.UnityMiniJSON Json (its importers MenuMode_Attributes, MenuMode_AttributesExternal and MenuMode_ExitGame name none of its types): MiniJSON's parse and serialize, handed on to the MiniJSON stand-in.
namespace Exitgames.UnityMiniJSON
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
