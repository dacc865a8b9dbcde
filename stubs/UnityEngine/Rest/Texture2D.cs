// Stand-in for Unity's UnityEngine.Texture2D: a texture whose pixels are kept in memory (bottom-left origin, row by row like Unity).
using System;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] result = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
			{
				Array.Copy(m_Pixels, (y + row) * m_Width + x, result, row * blockWidth, blockWidth);
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != m_Pixels.Length)
			{
				throw new ArgumentException("Texture2D.SetPixels: array size " + colors.Length + " does not match " + m_Width + "x" + m_Height);
			}
			Array.Copy(colors, m_Pixels, colors.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Texture2D.SetPixels: array too small for a " + blockWidth + "x" + blockHeight + " block");
			}
			for (int row = 0; row < blockHeight; row++)
			{
				Array.Copy(colors, row * blockWidth, m_Pixels, (y + row) * m_Width + x, blockWidth);
			}
		}

		public void Apply()
		{
			// The pixels kept here are what is "uploaded": there is no GPU copy to refresh.
		}

		void CheckBlock(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
			{
				throw new ArgumentException("Texture2D: block " + x + "," + y + " " + blockWidth + "x" + blockHeight + " is outside the " + m_Width + "x" + m_Height + " texture");
			}
		}
	}
}
