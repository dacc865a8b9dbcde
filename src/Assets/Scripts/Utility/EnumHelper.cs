/*
 * Answers name and value queries about enum types through reflection, caching each answer set per
 * type in static dictionaries so the reflection work for a type runs once per table. Each public
 * method checks its own table and validates and builds the entry only on a miss. Contains and
 * EnumIntValue share one table, so either call fills it for the other.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public static class EnumHelper {
	/// <summary>
	/// Four independent caches keyed by enum type; a type can be cached in one and absent from the
	/// others, and the stored list or dictionary itself is what later calls hand out.
	/// </summary>
	private static Dictionary<Type, IList<string>> enumToStringsMap = new Dictionary<Type, IList<string>>();
	private static Dictionary<Type, IList<int>> enumToIntValuesMap = new Dictionary<Type, IList<int>>();
	private static Dictionary<Type, Dictionary<int, string>> enumToEnumIntNamesMap = new Dictionary<Type, Dictionary<int, string>>();
	private static Dictionary<Type, Dictionary<string, int>> enumToEnumIntValuesMap = new Dictionary<Type, Dictionary<string, int>>();
	
	public static IList<string> EnumNames(Type enumType) {
		IList<string> enumNames = null;
		if(!(enumToStringsMap.TryGetValue(enumType, out enumNames))) {
			ValidateType(enumType);
			enumNames = Enum.GetNames(enumType).ToList();
			enumToStringsMap[enumType] = enumNames;
		}
		
		return enumNames;
	}
	
	public static IList<int> EnumIntValues(Type enumType) {
		IList<int> enumValues = null;
		if(!(enumToIntValuesMap.TryGetValue(enumType, out enumValues))) {
			ValidateType(enumType);
			var values = Enum.GetValues(enumType);
			enumValues = new List<int>(values.Length);
			
			foreach(var val in values) {
				// Unboxing to int succeeds only for enums whose underlying type is int; others
				// throw InvalidCastException before anything is stored.
				enumValues.Add((int)val);				
			}
			enumToIntValuesMap[enumType] = enumValues;
		}
		return enumValues;
	}
	
	public static string EnumName(Type enumType, int enumVal) {
		Dictionary<int, string> mapForEnum = null;
		if(!(enumToEnumIntNamesMap.TryGetValue(enumType, out mapForEnum))) {
			ValidateType(enumType);
			mapForEnum = new Dictionary<int, string>();
			foreach(var val in Enum.GetValues(enumType)) {
				mapForEnum[(int)val] = Enum.GetName(enumType, val);
			}
			enumToEnumIntNamesMap[enumType] = mapForEnum;
		}
		// A value with no named member, such as a combination of flags, throws
		// KeyNotFoundException.
		return mapForEnum[enumVal];
	}
	
	public static int EnumIntValue(Type enumType, string enumName) {
		Dictionary<string, int> mapForEnum = null;
		if(!(enumToEnumIntValuesMap.TryGetValue(enumType, out mapForEnum))) {
			ValidateType(enumType);
			mapForEnum = new Dictionary<string, int>();
			var names = Enum.GetNames(enumType);
			foreach(var valName in names) {
				mapForEnum[valName] = (int)Enum.Parse(enumType, valName);
			}
			enumToEnumIntValuesMap[enumType] = mapForEnum;
		}
		
		// Lookup is case-sensitive; an unknown name throws KeyNotFoundException, so call Contains
		// first when unsure.
		return mapForEnum[enumName];
	}
	
	public static bool Contains(Type enumType, string enumName) {
		Dictionary<string, int> mapForEnum = null;
		if(!(enumToEnumIntValuesMap.TryGetValue(enumType, out mapForEnum))) {
			ValidateType(enumType);
			mapForEnum = new Dictionary<string, int>();
			var names = Enum.GetNames(enumType);
			foreach(var valName in names) {
				mapForEnum[valName] = (int)Enum.Parse(enumType, valName);
			}
			enumToEnumIntValuesMap[enumType] = mapForEnum;
		}
		
		return mapForEnum.ContainsKey(enumName);
	}
	
	/// <summary>
	/// Runs only on a cache miss; a non-enum type throws before any table entry is written, so
	/// every later call with that type throws again.
	/// </summary>
	private static void ValidateType( Type enumType ) { // Just a sanity check
		if(!enumType.IsEnum) {
			throw new System.ArgumentException("Type is not an enum type");
		}
	}
}
