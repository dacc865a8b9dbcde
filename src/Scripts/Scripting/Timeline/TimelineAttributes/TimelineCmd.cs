namespace ZALVATIA
{
	// One entry of TimelineController's sorted command list: the start or the end of a thread animation.
	public struct TimelineCmd
	{
		[System.Flags]
		public enum CmdFlags
		{
			hasEvents = 1,
			hasTimeJumps = 2,
		}

		public float startTime;
		public float endTime;
		public bool isStartTime;
		public TimelineThreadAnimation attrController;
		public CmdFlags cmdFlags;
	}
}
