/// <summary>
/// Plain data holder with one public DEPRECATEDMetaRewardProfile field.
/// </summary>
public class DEPRECATEDCardMessageServerReward
{

	public DEPRECATEDMetaRewardProfile DEPRECATEDrewardProfile;
}
