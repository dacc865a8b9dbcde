// Stand-in for Unity's UnityEngine.CharacterInfo: where a glyph sits in a font texture and how big it is.
namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int index;
		public Rect uv;
		public Rect vert;
		public float width;
		public int size;
		public bool flipped;
	}
}
