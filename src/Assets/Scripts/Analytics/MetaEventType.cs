namespace ZALVATIA
{
	// IDs of the meta tutorial events that TutorialEventManager tracks.
	public static class MetaEventType
	{
		public const string customizeCharacter = "customizeCharacter";
		public const string selectHomeState = "selectHomeState";
	}
}
