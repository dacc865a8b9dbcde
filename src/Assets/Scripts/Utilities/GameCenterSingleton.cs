// The platform's games service (Game Center on iOS); on Android it is Google Play Games.
public sealed class GameCenterSingleton : MonoSingletonAuto<GameCenterSingleton>
{
	public bool IsUserAuthenticated()
	{
		return MonoSingletonAuto<GooglePlaySingleton>.Instance.IsUserAuthenticated();
	}
}
