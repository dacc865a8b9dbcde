namespace CallaVik.Library
{
	public enum SyvoRaStartMissionResult
	{
		Success,
		Error
	}
}
