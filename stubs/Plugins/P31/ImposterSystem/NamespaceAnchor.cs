// Stand-in for the P31 plugin namespaces: MenuMode_MainMenu imports P31.ImposterSystem and the level files (LevelController, LevelModeBoot, LevelData, ...) import P31, naming none of their types; this declaration only makes both namespaces exist for those using lines.
namespace P31.ImposterSystem
{
	internal static class NamespaceAnchor
	{
	}
}
