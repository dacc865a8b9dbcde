// Stand-in for LitJson's LitJson.JsonMapper: objects to JSON and back by their public fields and properties, as LitJson maps them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PluginJson;

namespace LitJson
{
	public static class JsonMapper
	{
		private const int MaxDepth = 100;

		private class TypeMembers
		{
			public PropertyInfo[] Readable;
			public FieldInfo[] Fields;
			public Dictionary<string, MemberInfo> Writable = new Dictionary<string, MemberInfo>();
		}

		private static readonly ConcurrentDictionary<Type, TypeMembers> typeMembers = new ConcurrentDictionary<Type, TypeMembers>();

		public static string ToJson(object obj)
		{
			return JsonCore.Serialize(Export(obj, 0));
		}

		public static JsonData ToObject(string json)
		{
			return JsonData.FromPlain(Parse(json));
		}

		public static T ToObject<T>(string json)
		{
			object plain = Parse(json);
			return plain == null && typeof(T).IsValueType ? default(T) : (T)Import(typeof(T), plain);
		}

		// Empty text reads as null, as LitJson's reader finds no value in it.
		private static object Parse(string json)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}
			if (json.Trim().Length == 0)
			{
				return null;
			}
			try
			{
				return JsonCore.Parse(json);
			}
			catch (System.Text.Json.JsonException e)
			{
				throw new JsonException("Invalid JSON: " + e.Message, e);
			}
		}

		private static TypeMembers MembersOf(Type type)
		{
			return typeMembers.GetOrAdd(type, t =>
			{
				TypeMembers found = new TypeMembers();
				PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
				found.Readable = properties.Where(p => p.CanRead).ToArray();
				found.Fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
				foreach (PropertyInfo property in properties.Where(p => p.CanWrite))
				{
					found.Writable[property.Name] = property;
				}
				foreach (FieldInfo field in found.Fields)
				{
					found.Writable[field.Name] = field;
				}
				return found;
			});
		}

		// To JsonCore's plain values: collections item by item, other objects as their readable properties then public fields.
		private static object Export(object obj, int depth)
		{
			if (depth > MaxDepth)
			{
				throw new JsonException("Max allowed object depth reached while trying to export from type " + obj.GetType());
			}
			if (obj == null || obj is string || obj is bool || obj is char || obj is Enum || obj.GetType().IsPrimitive || obj is decimal)
			{
				return obj;
			}
			if (obj is JsonData)
			{
				return ((JsonData)obj).ToPlain();
			}
			if (obj is DateTime)
			{
				return Convert.ToString((DateTime)obj, DateTimeFormatInfo.InvariantInfo);
			}
			if (obj is IDictionary)
			{
				Dictionary<string, object> entries = new Dictionary<string, object>();
				foreach (DictionaryEntry entry in (IDictionary)obj)
				{
					entries[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Export(entry.Value, depth + 1);
				}
				return entries;
			}
			if (obj is IEnumerable)
			{
				List<object> items = new List<object>();
				foreach (object item in (IEnumerable)obj)
				{
					items.Add(Export(item, depth + 1));
				}
				return items;
			}
			TypeMembers members = MembersOf(obj.GetType());
			Dictionary<string, object> values = new Dictionary<string, object>();
			foreach (PropertyInfo property in members.Readable)
			{
				values[property.Name] = Export(property.GetValue(obj), depth + 1);
			}
			foreach (FieldInfo field in members.Fields)
			{
				values[field.Name] = Export(field.GetValue(obj), depth + 1);
			}
			return values;
		}

		// From JsonCore's plain values to the type asked for.
		private static object Import(Type type, object plain)
		{
			if (type == typeof(JsonData))
			{
				return JsonData.FromPlain(plain);
			}
			Type underlying = Nullable.GetUnderlyingType(type);
			if (plain == null)
			{
				if (type.IsValueType && underlying == null)
				{
					throw new JsonException("Can't assign null to an instance of type " + type);
				}
				return null;
			}
			if (underlying != null)
			{
				type = underlying;
			}
			Dictionary<string, object> members = plain as Dictionary<string, object>;
			if (members != null)
			{
				return ImportObject(type, members);
			}
			List<object> items = plain as List<object>;
			if (items != null)
			{
				return ImportArray(type, items);
			}
			return ImportValue(type, plain);
		}

		private static object ImportObject(Type type, Dictionary<string, object> members)
		{
			object instance = Activator.CreateInstance(type, true);
			Type[] dictionaryTypes = GenericArguments(type, typeof(IDictionary<,>));
			if (instance is IDictionary)
			{
				IDictionary dictionary = (IDictionary)instance;
				Type keyType = dictionaryTypes != null ? dictionaryTypes[0] : typeof(string);
				Type valueType = dictionaryTypes != null ? dictionaryTypes[1] : typeof(object);
				foreach (KeyValuePair<string, object> member in members)
				{
					dictionary[ImportKey(keyType, member.Key)] = Import(valueType, member.Value);
				}
				return instance;
			}
			TypeMembers typeMembers = MembersOf(type);
			foreach (KeyValuePair<string, object> member in members)
			{
				MemberInfo target;
				if (!typeMembers.Writable.TryGetValue(member.Key, out target))
				{
					continue;
				}
				PropertyInfo property = target as PropertyInfo;
				if (property != null)
				{
					property.SetValue(instance, Import(property.PropertyType, member.Value));
				}
				else
				{
					FieldInfo field = (FieldInfo)target;
					field.SetValue(instance, Import(field.FieldType, member.Value));
				}
			}
			return instance;
		}

		private static object ImportKey(Type keyType, string key)
		{
			if (keyType == typeof(string) || keyType == typeof(object))
			{
				return key;
			}
			if (keyType.IsEnum)
			{
				return Enum.Parse(keyType, key);
			}
			return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
		}

		private static object ImportArray(Type type, List<object> items)
		{
			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(Import(elementType, items[i]), i);
				}
				return array;
			}
			if (!typeof(IList).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
			{
				throw new JsonException("Type " + type + " can't act as an array");
			}
			Type[] listTypes = GenericArguments(type, typeof(IList<>));
			Type itemType = listTypes != null ? listTypes[0] : typeof(object);
			IList list = (IList)Activator.CreateInstance(type, true);
			foreach (object item in items)
			{
				list.Add(Import(itemType, item));
			}
			return list;
		}

		// A JSON string, number or bool: taken as it is, as a number of another width, an enum from its number,
		// or through the type's implicit conversion from the JSON value's type (as LitJson does for e.g. MetaID from string).
		private static object ImportValue(Type type, object value)
		{
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
			{
				value = (int)(long)value;
			}
			Type valueType = value.GetType();
			if (type.IsAssignableFrom(valueType))
			{
				return value;
			}
			bool isNumber = value is int || value is long || value is double;
			if (type.IsEnum && isNumber && !(value is double))
			{
				return Enum.ToObject(type, value);
			}
			bool isFloating = type == typeof(double) || type == typeof(float) || type == typeof(decimal);
			if (isNumber && (type.IsPrimitive || type == typeof(decimal)) && type != typeof(bool) && type != typeof(char) && (isFloating || !(value is double)))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			if (value is string && type == typeof(char) && ((string)value).Length == 1)
			{
				return ((string)value)[0];
			}
			if (value is string && type == typeof(DateTime))
			{
				return Convert.ToDateTime((string)value, DateTimeFormatInfo.InvariantInfo);
			}
			foreach (Type from in ConversionSources(valueType))
			{
				MethodInfo conversion = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == from);
				if (conversion != null)
				{
					return conversion.Invoke(null, new object[] { Convert.ChangeType(value, from, CultureInfo.InvariantCulture) });
				}
			}
			throw new JsonException(string.Format("Can't assign value '{0}' (type {1}) to type {2}", value, valueType, type));
		}

		private static Type[] ConversionSources(Type valueType)
		{
			if (valueType == typeof(int))
			{
				return new[] { typeof(int), typeof(long), typeof(double) };
			}
			if (valueType == typeof(long))
			{
				return new[] { typeof(long), typeof(double) };
			}
			return new[] { valueType };
		}

		private static Type[] GenericArguments(Type type, Type genericInterface)
		{
			Type found = type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface);
			return found == null ? null : found.GetGenericArguments();
		}
	}
}
