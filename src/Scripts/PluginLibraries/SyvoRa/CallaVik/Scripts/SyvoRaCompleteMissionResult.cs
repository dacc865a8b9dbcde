namespace CallaVik.Library
{
	public enum SyvoRaCompleteMissionResult
	{
		Success,
		Error
	}
}
