using System;
using System.IO;

namespace ZALVATIA
{
	// Ascii85 (Adobe's alphabet '!'..'u', 'z' for a group of four zero bytes, no <~ ~> delimiters): four bytes to five characters, a short last group to one character more than its bytes.
	public static class Base85
	{
		public static byte[] Encode(byte[] data)
		{
			MemoryStream output = new MemoryStream(data.Length * 5 / 4 + 5);
			byte[] chars = new byte[5];
			for (int i = 0; i < data.Length; i += 4)
			{
				int count = Math.Min(4, data.Length - i);
				uint value = 0;
				for (int j = 0; j < 4; j++)
				{
					value = (value << 8) | (j < count ? data[i + j] : (uint)0);
				}
				if (value == 0 && count == 4)
				{
					output.WriteByte((byte)'z');
					continue;
				}
				for (int j = 4; j >= 0; j--)
				{
					chars[j] = (byte)('!' + value % 85);
					value /= 85;
				}
				output.Write(chars, 0, count + 1);
			}
			return output.ToArray();
		}

		public static byte[] Decode(byte[] text)
		{
			MemoryStream output = new MemoryStream(text.Length * 4 / 5 + 4);
			uint value = 0;
			int count = 0;
			foreach (byte c in text)
			{
				if (c == 'z' && count == 0)
				{
					output.Write(new byte[4], 0, 4);
					continue;
				}
				if (c < '!' || c > 'u')
				{
					if (c == ' ' || c == '\n' || c == '\r' || c == '\t')
					{
						continue;
					}
					throw new FormatException("Invalid Base85 character " + c);
				}
				value = value * 85 + (uint)(c - '!');
				count++;
				if (count == 5)
				{
					WriteGroup(output, value, 4);
					value = 0;
					count = 0;
				}
			}
			if (count == 1)
			{
				throw new FormatException("Truncated Base85 group");
			}
			if (count > 0)
			{
				for (int j = count; j < 5; j++)
				{
					value = value * 85 + 84;
				}
				WriteGroup(output, value, count - 1);
			}
			return output.ToArray();
		}

		private static void WriteGroup(Stream output, uint value, int count)
		{
			for (int j = 0; j < count; j++)
			{
				output.WriteByte((byte)(value >> (24 - 8 * j)));
			}
		}
	}
}
