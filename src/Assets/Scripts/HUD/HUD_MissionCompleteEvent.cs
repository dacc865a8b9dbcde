/*
 * Holds only an event name; its Start and Update do nothing.
 */
using UnityEngine;

public sealed class HUD_MissionCompleteEvent : MonoBehaviour {

	public string EventName;

	void Start () {
	
	}

	void Update () {
	
	}
}
