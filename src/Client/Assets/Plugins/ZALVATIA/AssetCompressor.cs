using System.IO;

namespace ZALVATIA
{
	// Asset bundles ship LZ4Ash-packed; this unpacks one to its place on the device.
	public static class AssetCompressor
	{
		public static void DecompressBytes(byte[] packed, string deviceFile)
		{
			byte[] unpacked = null;
			LZ4Ash.Unpack(ref packed, ref unpacked);
			File.WriteAllBytes(deviceFile, unpacked);
		}
	}
}
