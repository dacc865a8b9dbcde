// Stand-in for Unity's script message dispatch: finds Awake/Update/... and SendMessage targets by reflection (private ones too), cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Parameterless = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Named = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		static MethodInfo[] FindAll(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Named.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				s_Named[type] = byName;
			}
			MethodInfo[] methods;
			if (!byName.TryGetValue(name, out methods))
			{
				List<MethodInfo> found = new List<MethodInfo>();
				for (Type t = type; t != null && t.Assembly != s_EngineAssembly; t = t.BaseType)
				{
					foreach (MethodInfo method in t.GetMethods(Flags))
					{
						if (method.Name == name && !method.IsGenericMethodDefinition && !found.Exists(m => m.GetBaseDefinition() == method.GetBaseDefinition()))
						{
							found.Add(method);
						}
					}
				}
				methods = found.ToArray();
				byName[name] = methods;
			}
			return methods;
		}

		internal static MethodInfo FindParameterless(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!s_Parameterless.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				s_Parameterless[type] = byName;
			}
			MethodInfo result;
			if (!byName.TryGetValue(name, out result))
			{
				foreach (MethodInfo method in FindAll(type, name))
				{
					if (method.GetParameters().Length == 0)
					{
						result = method;
						break;
					}
				}
				byName[name] = result;
			}
			return result;
		}

		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			MethodInfo fallback = null;
			foreach (MethodInfo method in FindAll(type, name))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(parameters[0].ParameterType) != null : parameters[0].ParameterType.IsInstanceOfType(value)))
				{
					if (value != null)
					{
						return method;
					}
					fallback = fallback ?? method;
				}
				else if (parameters.Length == 0)
				{
					if (value == null)
					{
						return method;
					}
					fallback = fallback ?? method;
				}
			}
			return fallback;
		}

		internal static object Invoke(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e, target as Object);
				return null;
			}
		}

		internal static bool Has(object target, string name)
		{
			return FindParameterless(target.GetType(), name) != null;
		}

		internal static object Call(object target, string name)
		{
			MethodInfo method = FindParameterless(target.GetType(), name);
			return method != null ? Invoke(target, method, null) : null;
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component component in go.m_Components.ToArray())
			{
				MonoBehaviour script = component as MonoBehaviour;
				if (script == null || script.m_Destroyed)
				{
					continue;
				}
				MethodInfo method = FindMethod(script.GetType(), name, value);
				if (method != null)
				{
					received = true;
					Invoke(script, method, method.GetParameters().Length == 1 ? new object[] { value } : null);
				}
			}
			return received;
		}

		internal static void CallAfterCreate(ScriptableObject instance)
		{
			Call(instance, "Awake");
			Call(instance, "OnEnable");
		}
	}
}
