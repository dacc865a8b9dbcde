using System;

// One offer, filled by OfferManager from the "field=value|field=value" string of its meta experiment.
public class OfferData
{
	public string UID;
	public int storageKey;
	public string contentID;
	public string skuID;
	public string analyticsID;
	public int activeTimeMinutes;
	public float iapMultiplier;
	public string triggerEvents;		// comma separated trigger point events ("CompleteMission", "FailMission", ...)
	public string triggerExpression;
	public string rawExperimentData;

	// A trigger point event ID may carry a suffix ("CompleteMission_<missionUID>").
	public bool CanTrigger(string eventID)
	{
		if (string.IsNullOrEmpty(triggerEvents) || string.IsNullOrEmpty(eventID))
		{
			return false;
		}
		foreach (string triggerEvent in triggerEvents.Split(','))
		{
			string name = triggerEvent.Trim();
			if (name.Length > 0 && eventID.StartsWith(name, StringComparison.Ordinal))
			{
				return true;
			}
		}
		return false;
	}
}
