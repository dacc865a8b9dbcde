// Stand-in for Unity's Instantiate: clones a GameObject tree and its components, copying fields as Unity serializes them and remapping references inside the tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceRoot = original as GameObject ?? ((original as Component) != null ? ((Component)original).m_GameObject : null);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (sourceRoot == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					Messages.CallAfterCreate((ScriptableObject)copy);
				}
				return copy;
			}
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(sourceRoot, null, map, pairs);
			root.name = sourceRoot.name + "(Clone)";
			root.m_Transform.m_LocalPosition = position ?? sourceRoot.m_Transform.position;
			root.m_Transform.m_LocalRotation = rotation ?? sourceRoot.m_Transform.rotation;
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map);
			}
			if (root.activeInHierarchy)
			{
				Lifecycle.HierarchyActiveChanged(root, true);
			}
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.m_Transform] = copy.m_Transform;
			copy.m_ActiveSelf = source.m_ActiveSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			copy.hideFlags = source.hideFlags;
			Transform transform = copy.m_Transform;
			transform.m_LocalPosition = source.m_Transform.m_LocalPosition;
			transform.m_LocalRotation = source.m_Transform.m_LocalRotation;
			transform.m_LocalScale = source.m_Transform.m_LocalScale;
			if (parent != null)
			{
				transform.m_Parent = parent;
				parent.m_Children.Add(transform);
			}
			foreach (Component component in source.m_Components)
			{
				if (component is Transform || component.m_Destroyed)
				{
					continue;
				}
				Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
				Lifecycle.Attach(copy, clone);
				map[component] = clone;
				pairs.Add(new KeyValuePair<Component, Component>(component, clone));
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				CloneTree(child.m_GameObject, transform, map, pairs);
			}
			return copy;
		}

		static FieldInfo[] CopiedFields(Type type)
		{
			FieldInfo[] fields;
			if (!s_Fields.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				{
					bool engineType = t.Assembly == s_EngineAssembly;
					if (t == typeof(Component) || t == typeof(MonoBehaviour))
					{
						continue;
					}
					foreach (FieldInfo field in t.GetFields(Flags))
					{
						if (field.IsLiteral || field.IsInitOnly && !engineType)
						{
							continue;
						}
						if (engineType || IsSerialized(field))
						{
							list.Add(field);
						}
					}
				}
				fields = list.ToArray();
				s_Fields[type] = fields;
			}
			return fields;
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsDefined(typeof(NonSerializedAttribute), false) || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)))
			{
				return false;
			}
			return IsSerializableType(field.FieldType);
		}

		static bool IsSerializableType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableElement(type.GetGenericArguments()[0]);
			}
			return IsSerializableElement(type);
		}

		static bool IsSerializableElement(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray || type.IsGenericTypeDefinition || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return false;
			}
			return IsSerializableClass(type) || type.Assembly == s_EngineAssembly && type.IsValueType;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo field in CopiedFields(source.GetType()))
			{
				field.SetValue(target, CopyValue(field.GetValue(source), map, field.DeclaringType.Assembly == s_EngineAssembly));
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map, bool shallow)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			Object unityObject = value as Object;
			if (!ReferenceEquals(unityObject, null))
			{
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(CopyValue(source.GetValue(i), map, shallow), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList source = (IList)value;
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in source)
				{
					copy.Add(CopyValue(item, map, shallow));
				}
				return copy;
			}
			IDictionary dictionary = value as IDictionary;
			if (shallow && dictionary != null && type.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in dictionary)
				{
					copy[entry.Key] = CopyValue(entry.Value, map, true);
				}
				return copy;
			}
			if (shallow || type.Assembly == s_EngineAssembly || !IsSerializableClass(type))
			{
				return value;
			}
			object clone = type.IsValueType ? Activator.CreateInstance(type) : Construct(type);
			if (clone == null)
			{
				return value;
			}
			foreach (FieldInfo field in CopiedFields(type))
			{
				field.SetValue(clone, CopyValue(field.GetValue(value), map, false));
			}
			return clone;
		}

		static bool IsSerializableClass(Type type)
		{
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Construct(Type type)
		{
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return constructor != null ? constructor.Invoke(null) : null;
		}
	}
}
