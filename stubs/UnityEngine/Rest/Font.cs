// Stand-in for Unity's UnityEngine.Font: a dynamic font that lays requested glyphs out in a grid on its texture (fixed-pitch metrics); rebuilding the texture calls textureRebuildCallback like Unity.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Font : Object
	{
		public delegate void FontTextureRebuildCallback();

		const int TextureSize = 512;

		readonly List<CharacterInfo> m_Characters = new List<CharacterInfo>();
		int m_NextX;
		int m_NextY;
		int m_RowHeight;

		public Font()
		{
			material = new Material(Shader.Find("Font/Default"));
			material.mainTexture = new Texture2D(TextureSize, TextureSize);
		}

		public Material material { get; set; }

		public FontTextureRebuildCallback textureRebuildCallback { get; set; }

		public CharacterInfo[] characterInfo
		{
			get { return m_Characters.ToArray(); }
			set
			{
				m_Characters.Clear();
				m_Characters.AddRange(value);
			}
		}

		public void RequestCharactersInTexture(string characters, int size = 0)
		{
			if (size <= 0)
			{
				size = 16;
			}
			List<char> missing = new List<char>();
			foreach (char c in characters)
			{
				if (Find(c, size) < 0 && !missing.Contains(c))
				{
					missing.Add(c);
				}
			}
			if (missing.Count == 0)
			{
				return;
			}
			bool rebuilt = false;
			foreach (char c in missing)
			{
				if (!Place(c, size))
				{
					m_Characters.Clear();
					m_NextX = m_NextY = m_RowHeight = 0;
					rebuilt = true;
					foreach (char again in characters)
					{
						if (Find(again, size) < 0)
						{
							Place(again, size);
						}
					}
					break;
				}
			}
			if (rebuilt && textureRebuildCallback != null)
			{
				textureRebuildCallback();
			}
		}

		int Find(char c, int size)
		{
			for (int i = 0; i < m_Characters.Count; i++)
			{
				if (m_Characters[i].index == c && (size == 0 || m_Characters[i].size == size))
				{
					return i;
				}
			}
			return -1;
		}

		bool Place(char c, int size)
		{
			int glyphWidth = c == ' ' ? Mathf.CeilToInt(size * 0.3f) : Mathf.CeilToInt(size * 0.6f);
			int glyphHeight = size;
			if (m_NextX + glyphWidth > TextureSize)
			{
				m_NextX = 0;
				m_NextY += m_RowHeight;
				m_RowHeight = 0;
			}
			if (m_NextY + glyphHeight > TextureSize)
			{
				return false;
			}
			CharacterInfo info = new CharacterInfo();
			info.index = c;
			info.size = size;
			info.width = glyphWidth;
			info.uv = new Rect((float)m_NextX / TextureSize, (float)m_NextY / TextureSize, (float)glyphWidth / TextureSize, (float)glyphHeight / TextureSize);
			info.vert = new Rect(0f, size * 0.8f, glyphWidth, -glyphHeight);
			m_Characters.Add(info);
			m_NextX += glyphWidth;
			m_RowHeight = Mathf.Max(m_RowHeight, glyphHeight);
			return true;
		}
	}
}
