namespace ZALVATIA
{
	// The data validation file shipped with the asset bundles: which data build they are and whether they are packed.
	public class DataBuildVersion
	{
		public int version;
		public bool compressionEnabled;

		public bool IsNewer(DataBuildVersion other)
		{
			return other == null || version > other.version;
		}
	}
}
