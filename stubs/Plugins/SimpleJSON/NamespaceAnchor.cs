// Stand-in for the SimpleJSON library: MenuMode_Invite and UIHelper import it but name none of its types; this declaration only makes the namespace exist for those using lines.
namespace SimpleJSON
{
	internal static class NamespaceAnchor
	{
	}
}
