/*
 * Turns the other scripts on its GameObject on or off, depending on whether any of its filter
 * names is in a static set of active filters shared by all instances. Each change to that set
 * bumps a version counter. Each instance retests in Update only when its own copy of the counter
 * is behind; that copy starts at -1, so the first Update always tests.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpawnFilter : MonoBehaviour {
	public static string[] filterNames = {"CIVA", "CIVB", "CIVC", "GRUNTA", "GRUNTB", "HEAVYA", "HEAVYB", "BOSSA", "BOSSB"};
	public List<string> enableFilters = new List<string>();

	private static SpawnFilter cloneFilter = null;
	private static List<string> activeFilters = new List<string>();
	private static int activeFilterValidate = 0;
	private int localFilterValidate = -1;

	void Awake()
	{
		if (cloneFilter != null)
		{
			enableFilters.Clear();
			enableFilters.AddRange(cloneFilter.enableFilters);
			cloneFilter = null;
			this.enabled = false;
		}
	}
	
	void Update () {
		
		if (CanTestFilters())
		{
			bool result = TestFilters();
			EnableComponents(result);
			UpdateFilterValidation();
		}
	}

	/// <summary>
	/// On enable it can only switch components off; switching them back on is left to Update.
	/// </summary>
	public void OnEnable()
	{
		bool result = TestFilters ();

		if (result == false) {
			EnableComponents(result);
		}
	}

	private bool CanTestFilters()
	{
		return (localFilterValidate != activeFilterValidate);
	}

	private void UpdateFilterValidation()
	{
		localFilterValidate = activeFilterValidate;
	}

	private bool TestFilters()
	{
		List<string> activeFilters = GetActiveFilters();
		foreach (string filter in enableFilters)
		{
			if (activeFilters.Contains(filter))
			{
				return true;
			}
		}
		return false;
	}

	private void EnableComponents(bool state)
	{
		MonoBehaviour[] components = GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour component in components)
		{
			if (component != this)
			{
				component.enabled = state;
			}
		}
	}

	private List<string> GetActiveFilters()
	{
		return activeFilters;
	}

	public static void ClearActiveFilters()
	{
		activeFilters.Clear ();
	}
	
	public static void AddActiveFilter(string filter)
	{
		if (!activeFilters.Contains(filter))
		{
			activeFilters.Add(filter);
			activeFilterValidate ++;
		}
	}
	
	public static void RemoveActiveFilter(string filter)
	{
		if (activeFilters.Contains(filter))
		{
			activeFilters.Remove(filter);
			activeFilterValidate ++;
		}
	}

	/// <summary>
	/// The static slot lets the Awake of a newly added SpawnFilter copy the source's filter names.
	/// That copy starts disabled, and the slot is cleared afterwards so later Awakes copy nothing.
	/// </summary>
	public static void AddFilter(GameObject go, SpawnFilter srcFilter)
	{
		cloneFilter = srcFilter;
		Helper.GetOrAddComponent<SpawnFilter>(go);
		cloneFilter = null;
	}
}
