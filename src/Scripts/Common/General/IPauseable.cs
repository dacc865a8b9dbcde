// Behaviours that PauseManager tells when the game pauses and resumes.
public interface IPauseable
{
	void OnPause(bool doPause);
}
