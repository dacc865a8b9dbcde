// Stand-in for LitJson's LitJson.JsonData: a JSON value (object, array, string, int, long, double or bool) read by JsonMapper.ToObject(string).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PluginJson;

namespace LitJson
{
	public class JsonData
	{
		private JsonType type;
		// string, int, long, double or bool for the simple types; the containers below for Object and Array.
		private object value;
		private Dictionary<string, JsonData> members;
		private List<JsonData> items;

		private JsonData(JsonType type, object value)
		{
			this.type = type;
			this.value = value;
		}

		public int Count
		{
			get
			{
				if (type == JsonType.Object)
				{
					return members.Count;
				}
				if (type == JsonType.Array)
				{
					return items.Count;
				}
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		public void SetJsonType(JsonType newType)
		{
			if (type == newType)
			{
				return;
			}
			type = newType;
			members = newType == JsonType.Object ? new Dictionary<string, JsonData>() : null;
			items = newType == JsonType.Array ? new List<JsonData>() : null;
			switch (newType)
			{
			case JsonType.String: value = string.Empty; break;
			case JsonType.Int: value = 0; break;
			case JsonType.Long: value = 0L; break;
			case JsonType.Double: value = 0.0; break;
			case JsonType.Boolean: value = false; break;
			default: value = null; break;
			}
		}

		// Key lookup; a key the object does not have throws KeyNotFoundException, as in LitJson.
		public JsonData this[string key]
		{
			get
			{
				EnsureObject();
				return members[key];
			}
			set
			{
				EnsureObject();
				members[key] = value;
			}
		}

		// Position in an array, or in an object's members in document order.
		public JsonData this[int index]
		{
			get
			{
				if (type == JsonType.Object)
				{
					return members.Values.ElementAt(index);
				}
				EnsureArray();
				return items[index];
			}
			set
			{
				if (type == JsonType.Object)
				{
					members[members.Keys.ElementAt(index)] = value;
					return;
				}
				EnsureArray();
				items[index] = value;
			}
		}

		public string ToJson()
		{
			return JsonCore.Serialize(ToPlain());
		}

		public override string ToString()
		{
			switch (type)
			{
			case JsonType.Object: return "JsonData object";
			case JsonType.Array: return "JsonData array";
			case JsonType.None: return "Uninitialized JsonData";
			case JsonType.Double: return ((double)value).ToString(CultureInfo.InvariantCulture);
			default: return value.ToString();
			}
		}

		// An untyped JsonData becomes an object on first keyed use, as in LitJson.
		private void EnsureObject()
		{
			if (type == JsonType.None)
			{
				SetJsonType(JsonType.Object);
			}
			if (type != JsonType.Object)
			{
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
		}

		private void EnsureArray()
		{
			if (type == JsonType.None)
			{
				SetJsonType(JsonType.Array);
			}
			if (type != JsonType.Array)
			{
				throw new InvalidOperationException("Instance of JsonData is not a list");
			}
		}

		// From JsonCore's plain values; JSON null is a null JsonData, numbers that fit an int are Int, as LitJson reads them.
		internal static JsonData FromPlain(object plain)
		{
			if (plain == null)
			{
				return null;
			}
			Dictionary<string, object> plainMembers = plain as Dictionary<string, object>;
			if (plainMembers != null)
			{
				JsonData data = new JsonData(JsonType.Object, null);
				data.members = new Dictionary<string, JsonData>();
				foreach (KeyValuePair<string, object> member in plainMembers)
				{
					data.members[member.Key] = FromPlain(member.Value);
				}
				return data;
			}
			List<object> plainItems = plain as List<object>;
			if (plainItems != null)
			{
				JsonData data = new JsonData(JsonType.Array, null);
				data.items = plainItems.Select(FromPlain).ToList();
				return data;
			}
			if (plain is string)
			{
				return new JsonData(JsonType.String, plain);
			}
			if (plain is bool)
			{
				return new JsonData(JsonType.Boolean, plain);
			}
			if (plain is double)
			{
				return new JsonData(JsonType.Double, plain);
			}
			long number = (long)plain;
			if (number >= int.MinValue && number <= int.MaxValue)
			{
				return new JsonData(JsonType.Int, (int)number);
			}
			return new JsonData(JsonType.Long, number);
		}

		internal object ToPlain()
		{
			switch (type)
			{
			case JsonType.Object:
				Dictionary<string, object> plainMembers = new Dictionary<string, object>();
				foreach (KeyValuePair<string, JsonData> member in members)
				{
					plainMembers[member.Key] = member.Value == null ? null : member.Value.ToPlain();
				}
				return plainMembers;
			case JsonType.Array:
				return items.Select(item => item == null ? null : item.ToPlain()).ToList();
			default:
				return value;
			}
		}

		private static object Held(JsonData data, JsonType wanted, string what)
		{
			if (data.type != wanted)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold " + what);
			}
			return data.value;
		}

		public static explicit operator string(JsonData data)
		{
			return data == null ? null : (string)Held(data, JsonType.String, "a string");
		}

		public static explicit operator int(JsonData data)
		{
			return (int)Held(data, JsonType.Int, "an int");
		}
	}
}
