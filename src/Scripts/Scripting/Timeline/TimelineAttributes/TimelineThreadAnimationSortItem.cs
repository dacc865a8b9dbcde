namespace ZALVATIA
{
	// A thread animation's start or end time while TimelineController sorts them into its command list.
	public struct TimelineThreadAnimationSortItem
	{
		public float sortTime;
		public TimelineThreadAnimation attrController;
		public int sortValue;
		public TimelineCmd.CmdFlags cmdFlags;
	}
}
