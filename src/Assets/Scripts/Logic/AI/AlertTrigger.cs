/*
 * When the component starts, raises one alert at this object's position through the AIAlertManager
 * singleton, with a duration chosen from its time mode.
 */
using UnityEngine;

public class AlertTrigger : MonoBehaviour {

	[System.Serializable]
	public enum TimeType {UseTimeValue, Continuous, SingleFrame};

	public AIAlerter.AlertType alertType = AIAlerter.AlertType.ALL;
	public float radius = 10.0f;
	public float time = -1.0f;
	public TimeType timeType = TimeType.SingleFrame;
	public int alertLevel = 100;
	
	public string alertDescription = "AlertTrigger";

	// Use this for initialization
	void Start () {
		// Convert timetype to time
		float tempItem = time;
		// Continuous becomes -1 and SingleFrame becomes 0.0001. UseTimeValue passes the time field
		// through unchanged.
		if (timeType == TimeType.Continuous)
		{
			tempItem = -1.0f;
		}
		else if (timeType == TimeType.SingleFrame)
		{
			tempItem = 0.0001f;  // Don't want to do zero
		}
		MonoSingleton<AIAlertManager>.Instance.CreateNewAlerter(alertDescription, transform.position, alertType, radius, tempItem, alertLevel);
	}
	

}
