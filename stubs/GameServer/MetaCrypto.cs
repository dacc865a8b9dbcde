// Stand-in for the game's meta server: the client's message scheme as ServerDataManager codes it. Requests are AES (Rijndael, 128-bit block, PKCS7) under keys d3/d4 with an HMAC-MD5 under d0, both base64url in the query; replies are LZ4Ash-packed ASCII JSON, AES-encrypted, followed by the 16-byte HMAC. The keys are the client's zero placeholders run through ServerDataManager.DoItToIt with its bankMessage.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZALVATIA;

namespace GameServer
{
	public static class MetaCrypto
	{
		private const int HashLength = 16;

		// ServerDataManager.bankMessage, the text the client's keys are drawn from.
		private const string BankMessage = "You know what it's like, you're raiding a bank when you suddenly realise you've left your spare ammo on the kitchen counter... You've just got to make those bullets count! Complete the mission with the number of bullets you have. Run out of bullets and you fail the mission.";

		private static readonly byte[] D0 = Derive(16);
		private static readonly byte[] D3 = Derive(32);
		private static readonly byte[] D4 = Derive(16);

		// ServerDataManager.DoItToIt on a new (zeroed) key array.
		private static byte[] Derive(int length)
		{
			byte[] key = new byte[length];
			byte[] str = Encoding.ASCII.GetBytes(BankMessage);
			for (int i = 0; i < key.Length; i++)
			{
				int pIndex = key[i];
				for (int x = pIndex + i; x < pIndex + i + HashLength; x++)
				{
					key[i] ^= str[x & 0xff];
				}
			}
			return key;
		}

		// The request card JSON from the query's Q (message) and H (HMAC); null if the HMAC does not match.
		public static string DecodeRequest(string q, string h)
		{
			byte[] message = FromBase64Url(q);
			if (!Hmac(message).SequenceEqual(FromBase64Url(h)))
			{
				return null;
			}
			return Encoding.UTF8.GetString(Crypt(message, false));
		}

		public static byte[] EncodeReply(string json)
		{
			byte[] text = Encoding.ASCII.GetBytes(json);
			byte[] packed = null;
			LZ4Ash.Pack(ref text, ref packed);
			byte[] message = Crypt(packed, true);
			return message.Concat(Hmac(message)).ToArray();
		}

		private static byte[] Hmac(byte[] data)
		{
			using (HMACMD5 hmac = new HMACMD5(D0))
			{
				return hmac.ComputeHash(data);
			}
		}

		private static byte[] Crypt(byte[] data, bool encrypt)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = D3;
				aes.IV = D4;
				aes.Padding = PaddingMode.PKCS7;
				using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
				{
					return transform.TransformFinalBlock(data, 0, data.Length);
				}
			}
		}

		private static string ToBase64Url(byte[] data)
		{
			return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
		}

		private static byte[] FromBase64Url(string text)
		{
			return Convert.FromBase64String(text.Replace('-', '+').Replace('_', '/').Replace(' ', '+'));
		}
	}
}
