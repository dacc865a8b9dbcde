/// <summary>
/// Data holder pairing a groupKey string with an array of asset path strings.
/// </summary>
public class EnemySkinGroup
{
	public string groupKey;
	public string[] assetPaths;
}
