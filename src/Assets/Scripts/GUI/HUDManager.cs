using System.Collections.Generic;
using UnityEngine;

// Keeps the level's HUD elements by name (each HUD_ElementBase registers its GameObject in
// Start) and shows, hides and switches them off for the level code. The manager object of the
// level scene (instance) also runs the elements' delayed shows and owns the 3D HUD camera.
public class HUDManager : MonoBehaviour
{
	public static HUDManager instance = null;

	private static readonly Dictionary<string, GameObject> elements = new Dictionary<string, GameObject>();

	public GameObject hudCamera = null;

	protected virtual void Awake()
	{
		instance = this;
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	// Counts down each element's delay and then shows or hides it as it asked for.
	protected virtual void Update()
	{
		foreach (GameObject go in Elements())
		{
			HUD_ElementBase element = go.GetComponent<HUD_ElementBase>();
			if (element != null && element.delayCount > 0.0f)
			{
				element.delayCount -= Time.deltaTime;
				if (element.delayCount <= 0.0f)
				{
					element.delayCount = 0.0f;
					element.Show(element.afterDelayShow);
				}
			}
		}
	}

	public static void AddHUDElement(GameObject element)
	{
		if (element != null)
		{
			elements[element.name] = element;
		}
	}

	public static GameObject GetHUDElementObject(string name)
	{
		GameObject go;
		if (name != null && elements.TryGetValue(name, out go))
		{
			if (go != null)
			{
				return go;
			}
			elements.Remove(name);
		}
		return null;
	}

	public static T GetHUDElementComponent<T>(string name) where T : Component
	{
		GameObject go = GetHUDElementObject(name);
		return go != null ? go.GetComponentInChildren<T>(true) : null;
	}

	// Shows or hides the named element; with setActive its GameObject is switched on or off
	// along with it, otherwise only the element is told (it may animate out while still on).
	public static void Show(string name, bool show = true, bool setActive = true)
	{
		GameObject go = GetHUDElementObject(name);
		if (go == null)
		{
			return;
		}
		HUD_ElementBase element = go.GetComponent<HUD_ElementBase>();
		if (setActive && show)
		{
			Activate(go, element, true);
		}
		if (element != null)
		{
			element.delayCount = 0.0f;
			element.Show(show);
		}
		if (setActive && !show)
		{
			Activate(go, element, false);
		}
	}

	public static void Hide(string name)
	{
		GameObject go = GetHUDElementObject(name);
		if (go == null)
		{
			return;
		}
		HUD_ElementBase element = go.GetComponent<HUD_ElementBase>();
		if (element != null)
		{
			element.delayCount = 0.0f;
			element.Hide();
		}
		else
		{
			go.SetActive(false);
		}
	}

	public static bool isShowing(string name)
	{
		GameObject go = GetHUDElementObject(name);
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		HUD_ElementBase element = go.GetComponent<HUD_ElementBase>();
		return element == null || element.IsShowing;
	}

	// Hides every element and switches them all off.
	public static void DisableAllHUDs()
	{
		foreach (GameObject go in Elements())
		{
			HUD_ElementBase element = go.GetComponent<HUD_ElementBase>();
			if (element != null)
			{
				element.delayCount = 0.0f;
				element.Show(false);
			}
			Activate(go, element, false);
		}
	}

	// Hides the elements on show that let the manager toggle them.
	public void HideActiveHUDs()
	{
		foreach (GameObject go in Elements())
		{
			HUD_ElementBase element = go.GetComponent<HUD_ElementBase>();
			if (element != null && element.IsShowing && element.allowAutoToggleHandling)
			{
				element.Hide();
			}
		}
	}

	public void Enable3DHUDCamera()
	{
		if (hudCamera != null)
		{
			hudCamera.SetActive(true);
		}
	}

	public void Disable3DHUDCamera()
	{
		if (hudCamera != null)
		{
			hudCamera.SetActive(false);
		}
	}

	private static void Activate(GameObject go, HUD_ElementBase element, bool active)
	{
		if (element != null)
		{
			element.Activate(active);
		}
		else
		{
			go.SetActive(active);
		}
	}

	// The registered elements that still exist.
	private static List<GameObject> Elements()
	{
		List<GameObject> result = new List<GameObject>();
		List<string> gone = new List<string>();
		foreach (KeyValuePair<string, GameObject> pair in elements)
		{
			if (pair.Value != null)
			{
				result.Add(pair.Value);
			}
			else
			{
				gone.Add(pair.Key);
			}
		}
		foreach (string name in gone)
		{
			elements.Remove(name);
		}
		return result;
	}
}
