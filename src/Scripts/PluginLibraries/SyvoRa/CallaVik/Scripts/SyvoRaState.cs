namespace CallaVik.Library
{
	public enum SyvoRaState
	{
		Idle,
		Initializing,
		Ready,
		MissionActive,
		MissionCompleting
	}
}
