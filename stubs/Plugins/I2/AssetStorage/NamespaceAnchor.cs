// Stand-in for I2's I2.AssetStorage: MenuMode_Options_GameSettings imports it but names none of its types; this declaration only makes the namespace exist for that using line.
namespace I2.AssetStorage
{
	internal static class NamespaceAnchor
	{
	}
}
