// Stand-in for Unity's scene bookkeeping: every live GameObject, script and loaded asset, and the end-of-frame destroy queue.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class SceneRegistry
	{
		struct PendingDestroy
		{
			public Object Target;
			public double Time;
		}

		internal static readonly List<GameObject> GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
		static readonly List<WeakReference<Object>> s_Assets = new List<WeakReference<Object>>();
		static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();
		static int s_PruneAssetsAt = 1024;

		internal static void Prune()
		{
			GameObjects.RemoveAll(go => go.m_Destroyed);
			Behaviours.RemoveAll(script => script.m_Destroyed);
		}

		internal static void Register(GameObject go)
		{
			GameObjects.Add(go);
		}

		internal static void RegisterAsset(Object asset)
		{
			if (s_Assets.Count >= s_PruneAssetsAt)
			{
				s_Assets.RemoveAll(r => !r.TryGetTarget(out Object o) || o.m_Destroyed);
				s_PruneAssetsAt = Math.Max(1024, s_Assets.Count * 2);
			}
			s_Assets.Add(new WeakReference<Object>(asset));
		}

		internal static void QueueDestroy(Object target, float delay)
		{
			s_DestroyQueue.Add(new PendingDestroy { Target = target, Time = UnityEngine.Time.s_Time + delay });
		}

		internal static void ProcessDestroyQueue()
		{
			bool destroyed = true;
			while (destroyed)
			{
				destroyed = false;
				foreach (PendingDestroy entry in s_DestroyQueue.ToArray())
				{
					if (entry.Time <= UnityEngine.Time.s_Time)
					{
						s_DestroyQueue.Remove(entry);
						Lifecycle.DestroyNow(entry.Target);
						destroyed = true;
					}
				}
			}
		}

		internal static Object[] FindObjects(Type type, bool includeInactiveAndAssets)
		{
			List<Object> found = new List<Object>();
			bool wantsGameObjects = type.IsAssignableFrom(typeof(GameObject));
			bool wantsComponents = type.IsInterface || type.IsAssignableFrom(typeof(Component)) || typeof(Component).IsAssignableFrom(type);
			foreach (GameObject go in GameObjects)
			{
				if (go.m_Destroyed || (!includeInactiveAndAssets && !go.activeInHierarchy))
				{
					continue;
				}
				if (wantsGameObjects)
				{
					found.Add(go);
				}
				if (wantsComponents)
				{
					foreach (Component component in go.m_Components)
					{
						if (type.IsInstanceOfType(component) && !component.m_Destroyed)
						{
							found.Add(component);
						}
					}
				}
			}
			if (includeInactiveAndAssets)
			{
				s_Assets.RemoveAll(r => !r.TryGetTarget(out Object o) || o.m_Destroyed);
				foreach (WeakReference<Object> reference in s_Assets)
				{
					Object asset;
					if (reference.TryGetTarget(out asset) && type.IsInstanceOfType(asset))
					{
						found.Add(asset);
					}
				}
			}
			Object[] result = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
			found.CopyTo(result);
			return result;
		}

		internal static void Clear()
		{
			s_DestroyQueue.Clear();
			foreach (GameObject go in GameObjects.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
				{
					Lifecycle.DestroyNow(go);
				}
			}
			foreach (WeakReference<Object> reference in s_Assets)
			{
				Object asset;
				if (reference.TryGetTarget(out asset))
				{
					asset.m_Destroyed = true;
				}
			}
			s_Assets.Clear();
			s_DestroyQueue.Clear();
			GameObjects.Clear();
			Behaviours.Clear();
			PendingStart.Clear();
		}
	}
}
