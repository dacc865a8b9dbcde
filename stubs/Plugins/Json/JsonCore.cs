// Stand-in for the JSON work the plugin JSON libraries (LitJson, MiniJSON, ...) share: parsing and writing through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PluginJson
{
	// The one parser and writer of the plugin stand-ins. Values are plain: Dictionary<string, object> (in document order),
	// List<object>, string, long (numbers without fraction or exponent that fit), double, bool, null.
	internal static class JsonCore
	{
		private static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		private static readonly JsonWriterOptions writeOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Throws System.Text.Json.JsonException on malformed text.
		public static object Parse(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json, readOptions))
			{
				return ToPlain(document.RootElement);
			}
		}

		private static object ToPlain(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> members = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					members[property.Name] = ToPlain(property.Value);
				}
				return members;
			case JsonValueKind.Array:
				List<object> items = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					items.Add(ToPlain(item));
				}
				return items;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long whole;
				if (element.TryGetInt64(out whole))
				{
					return whole;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		// Writes plain values, any IDictionary (keys as strings) and IEnumerable; enums as their number, chars as strings,
		// anything else as its ToString(). Floating point numbers always keep a fraction ("1.0"), so they read back as doubles.
		public static string Serialize(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writeOptions))
				{
					Write(writer, value);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is double)
			{
				WriteFraction(writer, ((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is float)
			{
				WriteFraction(writer, ((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is decimal)
			{
				writer.WriteNumberValue((decimal)value);
			}
			else if (value is ulong)
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (value is Enum || value is int || value is long || value is uint || value is short || value is ushort || value is byte || value is sbyte)
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else
			{
				writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		private static void WriteFraction(Utf8JsonWriter writer, string number)
		{
			if (number.IndexOf('.') < 0 && number.IndexOf('E') < 0)
			{
				number += ".0";
			}
			writer.WriteRawValue(number);
		}
	}
}
