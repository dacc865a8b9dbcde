/*
 * Event arguments that carry their own ID and send themselves through the global EventManager or a
 * given EventSet, optionally naming a source.
 */
using System;

public abstract class EventBase : EventArgs {
	public readonly string eventID;
	
	public EventBase(string eventID) {
		this.eventID = eventID;
	}

	public void Broadcast() { EventManager.BroadcastEvent(eventID, null, this); }
	public void BroadcastFrom(object src) { EventManager.BroadcastEvent(eventID, src, this); }
	public void BroadcastFromTo(object src, ZALVATIA.EventSet broadcaster) {
		broadcaster.BroadcastEvent (eventID, src, this);
	}
}
