// Base of the object logic modes (MenuMode, LevelMode*, AI action modes): override Begin/Update/LateUpdate/End/Change/Shutdown.
public abstract class LogicMode : LogicModeBase
{
	protected LogicMode()
		: base()
	{
	}
}
