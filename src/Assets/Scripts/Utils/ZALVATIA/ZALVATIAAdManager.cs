using System;
using UnityEngine;

// Client of the video-ad network, which is outside the game: no ad ever loads on this player, so
// none is available and a request to show one is refused (the finish callbacks never fire).
public sealed class ZALVATIAAdManager : MonoSingletonAuto<ZALVATIAAdManager>
{
	public static Action OnVideoStarted;
	public static Action<bool> OnVideoFinished;

	public bool IsVideoAvailable()
	{
		return false;
	}

	public bool ShowVideoAd()
	{
		Debug.Log("AdManager: no video ad available");
		return false;
	}
}
