// Stand-in for TheCartel.Xcode (an Xcode project library): modallevelDialog and modalhealthdialog import it but name none of its types; this declaration only makes the namespace exist for those using lines.
namespace TheCartel.Xcode
{
	internal static class NamespaceAnchor
	{
	}
}
