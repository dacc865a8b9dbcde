using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// The game's GameObject/Transform helpers; also callable as extension methods on the Unity types.
public static class Helper
{
	// Depth first search of root and its descendants (inactive ones too) for an object with the given name.
	public static Transform FindInChildren(this Transform root, string name)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == name)
		{
			return root;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = FindInChildren(root.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static GameObject FindInChildren(this GameObject root, string name)
	{
		if (root == null)
		{
			return null;
		}
		Transform found = FindInChildren(root.transform, name);
		return found != null ? found.gameObject : null;
	}

	// The first object with the given name that carries a component of the given type.
	public static Component FindInChildren(GameObject root, string name, Type componentType)
	{
		if (root == null)
		{
			return null;
		}
		return FindComponentInChildren(root.transform, name, componentType);
	}

	public static T FindInChildren<T>(this GameObject root, string name) where T : Component
	{
		if (root == null)
		{
			return null;
		}
		return FindComponentInChildren(root.transform, name, typeof(T)) as T;
	}

	public static T FindInChildren<T>(this Component root, string name) where T : Component
	{
		if (root == null)
		{
			return null;
		}
		return FindComponentInChildren(root.transform, name, typeof(T)) as T;
	}

	static Component FindComponentInChildren(Transform root, string name, Type componentType)
	{
		if (root.name == name)
		{
			Component component = root.GetComponent(componentType);
			if (component != null)
			{
				return component;
			}
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Component found = FindComponentInChildren(root.GetChild(i), name, componentType);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	// Every object under root (root included) with the given name that carries a T.
	public static T[] FindAllInChildren<T>(this GameObject root, string name) where T : Component
	{
		List<T> found = new List<T>();
		if (root != null)
		{
			CollectInChildren(root.transform, name, found);
		}
		return found.ToArray();
	}

	static void CollectInChildren<T>(Transform root, string name, List<T> found) where T : Component
	{
		if (root.name == name)
		{
			T component = root.GetComponent<T>();
			if (component != null)
			{
				found.Add(component);
			}
		}
		for (int i = 0; i < root.childCount; i++)
		{
			CollectInChildren(root.GetChild(i), name, found);
		}
	}

	// The direct children, as a list that stays valid while they are destroyed or moved.
	public static List<GameObject> FetchChildList(this Transform parent)
	{
		List<GameObject> children = new List<GameObject>();
		if (parent != null)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				children.Add(parent.GetChild(i).gameObject);
			}
		}
		return children;
	}

	public static void DestroyAllChildren(this GameObject parent)
	{
		if (parent == null)
		{
			return;
		}
		foreach (GameObject child in FetchChildList(parent.transform))
		{
			Object.Destroy(child);
		}
	}

	public static void SetChildrenActive(this Transform parent, bool state)
	{
		foreach (GameObject child in FetchChildList(parent))
		{
			child.SetActive(state);
		}
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		if (component == null)
		{
			component = go.AddComponent<T>();
		}
		return component;
	}

	public static T GetOrAddComponent<T>(this Component owner) where T : Component
	{
		return GetOrAddComponent<T>(owner.gameObject);
	}

	public static void SetLayer(this GameObject go, int layer, bool recursive)
	{
		go.layer = layer;
		if (recursive)
		{
			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				SetLayer(t.GetChild(i).gameObject, layer, true);
			}
		}
	}

	// Parents child under parent keeping an identity local transform.
	public static void SetParentLocal(this Transform child, Transform parent)
	{
		child.parent = parent;
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
		child.localScale = Vector3.one;
	}

	public static void SetParentLocal(this GameObject child, Transform parent)
	{
		SetParentLocal(child.transform, parent);
	}

	// Instantiates original without running its Awake/OnEnable: the copy comes back inactive.
	public static GameObject InstantiateDisabled(Object original, Transform parent = null)
	{
		GameObject prefab = original as GameObject;
		if (prefab == null)
		{
			Component component = original as Component;
			prefab = component != null ? component.gameObject : null;
		}
		if (prefab == null)
		{
			return null;
		}

		bool wasActive = prefab.activeSelf;
		prefab.SetActive(false);
		GameObject instance = Object.Instantiate(prefab) as GameObject;
		prefab.SetActive(wasActive);

		instance.name = prefab.name;
		if (parent != null)
		{
			instance.transform.parent = parent;
		}
		return instance;
	}

	public static Rect OffsetRect(Rect rect, float x, float y)
	{
		return new Rect(rect.x + x, rect.y + y, rect.width, rect.height);
	}

	// Moves every edge inwards by x (left and right) and y (top and bottom).
	public static Rect ShrinkRect(Rect rect, float x, float y)
	{
		return new Rect(rect.x + x, rect.y + y, rect.width - 2f * x, rect.height - 2f * y);
	}

	public static TimeModifier TimeModifier(this MonoBehaviour owner, ZALVATIA.TimeModifierRef timeModifierRef)
	{
		return timeModifierRef.GetTimeModifierComponent(owner);
	}

	// MurmurHash3 (x86, 32 bit) steps: add one 4 byte block, then finalize with the byte count.
	public static void MM3AddHash(uint k, ref uint hash)
	{
		k *= 0xcc9e2d51;
		k = (k << 15) | (k >> 17);
		k *= 0x1b873593;

		hash ^= k;
		hash = (hash << 13) | (hash >> 19);
		hash = hash * 5 + 0xe6546b64;
	}

	public static uint MM3Finalization(uint hash, int length)
	{
		hash ^= (uint)length;
		hash ^= hash >> 16;
		hash *= 0x85ebca6b;
		hash ^= hash >> 13;
		hash *= 0xc2b2ae35;
		hash ^= hash >> 16;
		return hash;
	}

	public static int GenerateHash<T>(T[] values)
	{
		uint hash = 0;
		foreach (T value in values)
		{
			MM3AddHash((uint)(value == null ? 0 : value.GetHashCode()), ref hash);
		}
		return (int)MM3Finalization(hash, values.Length * 4);
	}
}
