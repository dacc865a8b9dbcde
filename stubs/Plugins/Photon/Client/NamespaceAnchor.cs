// Stand-in for Photon's ExitGames.Client.Photon: MenuMode_PropertyList and MenuMode_Rewards import it but name none of its types; this declaration only makes the namespace exist for those using lines.
namespace ExitGames.Client.Photon
{
	internal static class NamespaceAnchor
	{
	}
}
