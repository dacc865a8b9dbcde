// Stand-in for the MiniJSON library's MiniJSON.Json: JSON text to Dictionary<string, object> / List<object> / string / long / double / bool / null.
using System.Collections.Generic;
using PluginJson;

namespace MiniJSON
{
	public static class Json
	{
		// MiniJSON does not throw on malformed text: it answers null.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				return JsonCore.Parse(json);
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}

		// The two options of this fork's overload (LangTrans passes true for both; its meaning is not in the
		// sources) leave MiniJSON's usual result as it is.
		public static object Deserialize(string json, bool option1, bool option2)
		{
			return Deserialize(json);
		}
	}
}
