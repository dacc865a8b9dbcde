/*
 * Compresses and expands byte arrays in an LZ4-style block format, preceded by a 4-byte
 * little-endian length of the uncompressed data. Pack hashes each 4-byte window into a 2^17-entry
 * table to find an earlier copy less than 65536 bytes back. For each match it emits a token, the
 * literals, a two-byte offset and any length extension bytes. Unpack reverses this through the
 * decoder class and returns the number of bytes written, or 0 for a malformed header or stream.
 */
using System;

namespace ZALVATIA
{
	public static class LZ4Ash
	{
		public const int mlBits = 4;
		public const uint mlMask = (1U << mlBits) - 1;
		public const int runBits = 4;
		public const uint runMask = (1U << runBits) - 1;
		
		const uint MaxInputSize = 0x7E000000;
		const uint incompressible = 128;
		const uint uninitHash = 2290649224;
		const int hashLog = 17;
		const uint hashTableSize = (1U << hashLog);
		const int minMatch = 4;
		const int hashShift = ((minMatch * 8) - hashLog);
		
		/// <summary>
		/// Returns the compressed length and shrinks dst to exactly that size. A null dst, or one
		/// smaller than CompressBound, is replaced first. Inputs of MaxInputSize bytes or more
		/// return 0.
		/// </summary>
		public static uint Pack(ref byte[] src, ref byte[] dst)
		{
			if (src.Length >= MaxInputSize)
			{
				return 0;
			}

			uint destSize = CompressBound((uint)src.Length);
			if (dst == null || dst.Length < (long)destSize)
			{
				dst = new byte[destSize];
			}
			encoder encoder = new encoder();
			encoder.src = src;
			encoder.dst = dst;		
			encoder.hashTable = new uint[hashTableSize];
			PutUint32(dst, (uint)src.Length);
			encoder.dpos = 4;
			uint step = 1;
			uint limit = incompressible;
			
			while (true)
			{
				// Once fewer than 4 bytes lie past pos, everything from anchor is flushed as a
				// final literal run with no offset; Unpack recognizes this as the end of the
				// stream.
				if (encoder.pos + minMatch >= encoder.src.Length)
				{
					encoder.writeLiterals ((uint)(encoder.src.Length - encoder.anchor), 0, encoder.anchor);
					System.Array.Resize(ref dst, (int)encoder.dpos);
					return encoder.dpos;
				}
				
				uint w = ((uint)encoder.src[encoder.pos + 3] << 24
					| (uint)encoder.src[encoder.pos + 2] << 16
						| (uint)encoder.src[encoder.pos + 1] << 8
						| encoder.src[encoder.pos + 0]);
				
				uint h = (w * 2654435761U) >> hashShift;
				
				uint refe = encoder.hashTable[h] + uninitHash;
				encoder.hashTable[h] = encoder.pos - uninitHash;
				
				// A candidate is rejected when it lies 65536 or more bytes back, because the
				// offset is stored in two bytes, or when its 4 bytes differ from w.
				if ((encoder.pos - refe >> 16) != 0 || ((encoder.src[refe + 3] << 24
					| encoder.src[refe + 2] << 16
					| encoder.src[refe + 1] << 8
					| encoder.src[refe + 0]) != (int)w))
				{
					if (encoder.pos - encoder.anchor > (int)(limit))
					{
						// After more than limit unmatched bytes since anchor, the limit doubles
						// and the step grows by 1 + step/4. As limit goes 128, 256, 512, 1024,
						// 2048, step goes 1, 2, 3, 4, 6.
						limit <<= 1;
						step += 1 + (step >> 2);
					}
					encoder.pos += step;
					continue;
				}
				
				if (step > 1)
				{
					encoder.hashTable[h] = refe - uninitHash;
					encoder.pos -= step - 1;
					step = 1;
					continue;
				}
				
				limit = incompressible;
				
				uint litLength = encoder.pos - encoder.anchor;
				uint offset = encoder.pos - refe;
				uint litPos = encoder.anchor;
				
				encoder.pos += minMatch;
				refe += minMatch;
				
				encoder.anchor = encoder.pos;
				
				// Extends the match past the 4 bytes already known to be equal. mlLength counts
				// only these extra bytes, which is why Unpack adds minMatch back.
				while ((encoder.pos < encoder.src.Length) && (encoder.src[encoder.pos] == encoder.src[refe]))
				{
					encoder.pos++;
					refe++;
				}
				
				uint mlLength = encoder.pos - encoder.anchor;
				
				encoder.writeLiterals(litLength, mlLength, litPos);
				
				encoder.dst[encoder.dpos] = (byte)(offset);
				encoder.dst[encoder.dpos + 1] = (byte)(offset >> 8);
				encoder.dpos += 2;
				
				// Match lengths of 15 or more spill into bytes after the offset: 300 becomes 285
				// after removing 15, written as 255 and then 30.
				if (mlLength >= mlMask)
				{
					mlLength -= mlMask;
					while (mlLength >= 255)
					{
						mlLength -= 255;
						encoder.dst[encoder.dpos] = byte.MaxValue;
						encoder.dpos++;
					}
					encoder.dst[encoder.dpos] = (byte)(mlLength);
					encoder.dpos++;
				}
				
				encoder.anchor = encoder.pos;
			}
		}
		
		public static uint Unpack(ref byte[] src, ref byte[] dst)
		{
			if (src.Length < 4)
			{
				return 0;
			}
			
			uint destSize = GetUint32(src);
			
			if (destSize == 0)
			{
				return 0;
			}
			
			if (destSize > MaxInputSize)
			{
				return 0;
			}
			
			if (dst == null || dst.Length < (long)destSize)
			{
				dst = new byte[destSize];
			}
			
			decoder decoder = new decoder();
			decoder.src = src;
			decoder.dst = dst;
			decoder.spos = 4;

			// For matches closer than 4 bytes, the first 4 bytes are copied singly and this table
			// moves reff. The rest then copies from a distance that is a multiple of the repeat
			// period: distances 1 and 2 become 4, and distance 3 becomes 6.
			uint[] inc32Table = new uint[] { 0, 3, 2, 3 };
			
			while (true)
			{
				byte b;
				if (!decoder.readByte(out b))
				{
					return decoder.dpos;
				}
				// The high nibble is the literal count and the low nibble the match length; 15 in
				// either means extension bytes follow.
				uint litLength = (uint)(b >> runBits);
				
				if (litLength == runMask)
				{
					uint len;
					if (!decoder.getLen(out len))
					{
						return 0;
					}
					litLength += len;
				}
				
				if (decoder.spos + litLength > decoder.src.Length)
				{
					return 0;
				}
				
				for (int i = 0; i < litLength; i++)
				{
					decoder.dst[decoder.dpos + i] = decoder.src[decoder.spos + i];
				}
				decoder.spos += litLength;
				decoder.dpos += litLength;
				
				if (decoder.spos == decoder.src.Length)
				{
					return decoder.dpos;
				}
				
				// A match needs its two offset bytes plus at least one later byte, since Pack
				// always ends with a literal token.
				if (decoder.spos + 2 >= decoder.src.Length)
				{
					return 0;
				}
				uint offset = (uint)(decoder.src[decoder.spos] | (uint)(decoder.src[decoder.spos + 1] << 8));
				
				if (offset > decoder.dpos)
				{
					return 0;
				}
				decoder.spos += 2;
				decoder.reff = decoder.dpos - offset;
				litLength = (uint)(b & mlMask);
				
				if (litLength == mlMask)
				{
					uint len;
					if (!decoder.getLen(out len))
					{
						return 0;
					}
					litLength += len;
				}
				uint delta = decoder.dpos - decoder.reff;
				if (delta < minMatch)
				{
					decoder.cp(minMatch, inc32Table[delta]);
				}
				else
				{
					litLength += minMatch;
				}
				if (decoder.dpos + litLength > destSize)
				{
					return 0;
				}
				decoder.cp(litLength, 0);
			}
		}
		
		private static uint CompressBound(uint isize)
		{
			if (isize > MaxInputSize)
			{
				return 0;
			}
			return (isize + (isize / 255) + 16 + 4);
		}
		
		private static void PutUint32(byte[] dst, uint data)
		{
			dst[0] = (byte)(data & 0xFF);
			dst[1] = (byte)((data >> 8) & 0xFF);
			dst[2] = (byte)((data >> 16) & 0xFF);
			dst[3] = (byte)((data >> 24) & 0xFF);
		}
		private static uint GetUint32(byte[] dst)
		{
			return (uint)((dst[3] << 24) | (dst[2] << 16) | (dst[1] << 8) | dst[0]);
		}
		
		public class encoder
		{
			public byte[] src;
			public byte[] dst;		
			public uint[] hashTable;
			public uint pos;
			public uint anchor;
			public uint dpos;

			public encoder()
			{
			}
		
			/// <summary>
			/// Writes the token, then the literal length extension bytes and the literals, and
			/// leaves the offset and match extension to the caller. Twenty literals give high
			/// nibble 15 and one extension byte of 5; exactly 15 literals still write an extension
			/// byte of 0.
			/// </summary>
			public void writeLiterals(uint length, uint mlLen, uint pos)
			{
				byte token;
				
				uint runLength = length;

				if (runLength >= runMask)
				{
					token = (byte)(runMask);
				}
				else
				{
					token = (byte)(runLength);
				}
				
				if (mlLen >= mlMask)
				{
					dst[dpos] = (byte)((token << mlBits) + (mlMask));
				}
				else
				{
					dst[dpos] = (byte)((token << mlBits) + (mlLen));
				}
				
				dpos++;
				
				if (token == runMask)
				{
					runLength -= runMask;
					while (runLength >= 255)
					{
						dst[dpos] = 255;
						dpos++;
						runLength -= 255;
					}
					dst[dpos] = (byte)(runLength);
					dpos++;
				}
				
				for (int i = 0; i < length; i++)
				{
					dst[dpos + i] = src[pos + i];
				}
				dpos += length;
			}
		}
		
		public class decoder
		{
			public byte[] src;
			public byte[] dst;		
			public uint spos;
			public uint dpos;
			public uint reff;

			public decoder()
			{
			}
			
			public bool readByte(out byte b)
			{
				if (spos == src.Length)
				{
					b = 0;
					return false;
				}
				b = src[spos];
				spos++;
				return true;
			}
			
			/// <summary>
			/// Adds up the 255-valued bytes and the first byte below 255, so 255, 255, 10 gives
			/// 520; returns false if the input ends first.
			/// </summary>
			public bool getLen(out uint length)
			{
				length = 0;
				byte b;
				if (!readByte(out b))
				{
					return false;
				}

				while (b == 255)
				{
					length += 255;
					
					if(!readByte(out b))
					{
						return false;
					}
				}

				length += b;
				
				return true;
			}
			
			/// <summary>
			/// Copies forward one byte at a time, so an overlapping source repeats bytes just
			/// written. decr moves reff after the 4-byte copy for close matches.
			/// </summary>
			public void cp(uint length, uint decr)
			{
				for (int i = 0; i < length; i++)
				{
					dst[dpos + i] = dst[reff + i];
				}
				dpos += length;
				reff += length - decr;
			}
		}
	}
}
