/*
 * Component holding a single public string identifier for event data.
 */
using UnityEngine;

public class TimelineEventData : MonoBehaviour 
{
	public string eventID;
}
