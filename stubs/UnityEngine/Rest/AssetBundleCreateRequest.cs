// Stand-in for Unity's UnityEngine.AssetBundleCreateRequest: the result of AssetBundle.CreateFromMemory, done at once (there is no bundle to decode).
namespace UnityEngine
{
	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			assetBundle = bundle;
			SetDone();
		}

		public AssetBundle assetBundle { get; private set; }
	}
}
