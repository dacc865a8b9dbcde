namespace ZALVATIA
{
	// Names of TimelineEvent.EventTypes by what they mean to an event callback.
	public static class TimelineEventType
	{
		// The timeline has reached the event (its thread's start time), as the dialogs' "Event: Finished" markers are read.
		public const TimelineEvent.EventTypes OnEventCompleted = TimelineEvent.EventTypes.OnStartTime;
	}
}
