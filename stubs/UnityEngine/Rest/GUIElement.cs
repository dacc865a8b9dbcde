// Stand-in for Unity's UnityEngine.GUIElement: the base of the legacy screen-space GUIText/GUITexture behaviours.
namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
	}
}
