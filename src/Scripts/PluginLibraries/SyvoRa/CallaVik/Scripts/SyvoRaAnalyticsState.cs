namespace CallaVik.Library
{
	public enum SyvoRaAnalyticsState
	{
		Idle,
		Tracking,
		Paused
	}
}
