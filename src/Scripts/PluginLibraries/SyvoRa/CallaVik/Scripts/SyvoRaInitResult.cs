namespace CallaVik.Library
{
	public enum SyvoRaInitResult
	{
		Success,
		Error
	}
}
