/*
 * Looks up an experiment by name in the profile's experiment list, returning null when requests
 * are not yet safe, the list is missing or nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaExperiment
{
	public string Name;
	public string Id;
	public string Value;
};

public static class MetaExperimentManager
{
	public static MetaExperiment GetExperimentValue(string experimentKey)
	{
		MetaExperiment experiment = null;
		if (ProfileManager.Instance.SafeToRequest())
		{
			List<MetaExperiment> experiments = ProfileManager.Instance.Experiments;
			if (experiments != null)
			{
				for (int i = 0; i < experiments.Count; i++)
				{
					MetaExperiment ex = experiments[i];
					if (ex.Name != null && ex.Id != null && ex.Value != null && ex.Name == experimentKey)
					{
						// There is no break, so a later match replaces an earlier one and the last
						// match wins.
						experiment = ex;
					}
				}
			}
		}
		return experiment;
	}
};
