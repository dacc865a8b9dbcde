namespace ZALVATIA
{
	// A TimelineJump of a TimelineController with the span of its thread and the repeats it has left.
	public struct TimelineJumpEntry
	{
		public int repeatCount;
		public float startTime;
		public float endTime;
		public TimelineJump timelineJump;
	}
}
