// Stand-in for the Fabric audio middleware's Fabric.EventAction: what a posted event asks of its sound.
namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		PauseSound,
		UnpauseSound,
		SetVolume,
		StopAll,
		StartSoundInactive,
		StopSoundAndDestroy,
		StopSoundEvent,
		StopAllSoundsAndEvents
	}
}
