using UnityEngine;

public sealed class ZALVATIARemoteLog : MonoSingletonAuto<ZALVATIARemoteLog> {

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// The body is empty, so text passed here is discarded.
	/// </summary>
	public static void Log(string text)
	{
	}

}
