// Stand-in for Photon's Exitgames.UnityMiniJSON Json (its importers MenuMode_Attributes, MenuMode_AttributesExternal and MenuMode_ExitGame name none of its types): the class alone, no member of it is called.
namespace Exitgames.UnityMiniJSON
{
	public static class Json
	{
	}
}
