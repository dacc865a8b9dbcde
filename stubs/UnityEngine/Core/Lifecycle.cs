// Stand-in for Unity's script lifecycle: Awake/OnEnable/OnDisable/OnDestroy as components are added, (de)activated and destroyed.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal static void Attach(GameObject go, Component component)
		{
			component.m_GameObject = go;
			go.m_Components.Add(component);
			MonoBehaviour script = component as MonoBehaviour;
			if (script != null)
			{
				SceneRegistry.Behaviours.Add(script);
			}
		}

		internal static void Activate(Component component)
		{
			MonoBehaviour script = component as MonoBehaviour;
			if (script == null || script.m_Destroyed)
			{
				return;
			}
			if (!script.m_Awoken)
			{
				script.m_Awoken = true;
				Messages.Call(script, "Awake");
			}
			if (script.m_Enabled && !script.m_Destroyed && script.m_GameObject.activeInHierarchy)
			{
				Enable(script);
			}
		}

		internal static void Enable(MonoBehaviour script)
		{
			if (script.m_EnableCalled)
			{
				return;
			}
			script.m_EnableCalled = true;
			Messages.Call(script, "OnEnable");
			if (!script.m_Started && !script.m_StartPending)
			{
				script.m_StartPending = true;
				SceneRegistry.PendingStart.Add(script);
			}
		}

		internal static void Disable(MonoBehaviour script)
		{
			if (!script.m_EnableCalled)
			{
				return;
			}
			script.m_EnableCalled = false;
			Messages.Call(script, "OnDisable");
		}

		internal static void HierarchyActiveChanged(GameObject root, bool active)
		{
			List<GameObject> affected = new List<GameObject>();
			CollectActiveSubtree(root, affected);
			foreach (GameObject go in affected)
			{
				foreach (Component component in go.m_Components.ToArray())
				{
					if (go.activeInHierarchy != active)
					{
						return;
					}
					if (active)
					{
						Activate(component);
					}
					else
					{
						MonoBehaviour script = component as MonoBehaviour;
						if (script != null && !script.m_Destroyed)
						{
							Disable(script);
							Coroutines.Stop(script, c => true);
						}
					}
				}
			}
		}

		static void CollectActiveSubtree(GameObject go, List<GameObject> result)
		{
			result.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					CollectActiveSubtree(child.m_GameObject, result);
				}
			}
		}

		static void CollectSubtree(GameObject go, List<GameObject> result)
		{
			result.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
			{
				CollectSubtree(child.m_GameObject, result);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if (ReferenceEquals(target, null) || target.m_Destroyed)
			{
				return;
			}
			GameObject go = target as GameObject;
			Component component = target as Component;
			if (go != null)
			{
				DestroyGameObject(go);
			}
			else if (component != null)
			{
				DestroyComponent(component);
			}
			else
			{
				if (target is ScriptableObject)
				{
					Messages.Call(target, "OnDisable");
					Messages.Call(target, "OnDestroy");
				}
				target.m_Destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectSubtree(go, tree);
			foreach (GameObject node in tree)
			{
				foreach (Component component in node.m_Components.ToArray())
				{
					MonoBehaviour script = component as MonoBehaviour;
					if (script != null && !script.m_Destroyed)
					{
						Disable(script);
						Coroutines.Stop(script, c => true);
						Invoker.Cancel(script, null);
						if (script.m_Awoken)
						{
							Messages.Call(script, "OnDestroy");
						}
					}
				}
			}
			if (go.m_Destroyed)
			{
				return;
			}
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null)
			{
				parent.m_Children.Remove(go.m_Transform);
				go.m_Transform.m_Parent = null;
			}
			foreach (GameObject node in tree)
			{
				node.m_Destroyed = true;
				foreach (Component component in node.m_Components)
				{
					component.m_Destroyed = true;
					MonoBehaviour script = component as MonoBehaviour;
					if (script != null)
					{
						Coroutines.Stop(script, c => true);
						Invoker.Cancel(script, null);
					}
				}
			}
		}

		static void DestroyComponent(Component component)
		{
			MonoBehaviour script = component as MonoBehaviour;
			if (script != null)
			{
				Disable(script);
				Coroutines.Stop(script, c => true);
				Invoker.Cancel(script, null);
				if (script.m_Awoken)
				{
					Messages.Call(script, "OnDestroy");
				}
			}
			if (component.m_GameObject != null)
			{
				component.m_GameObject.m_Components.Remove(component);
			}
			component.m_Destroyed = true;
		}
	}
}
