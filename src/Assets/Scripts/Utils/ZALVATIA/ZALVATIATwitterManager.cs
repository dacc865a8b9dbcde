using System;
using System.Collections.Generic;
using UnityEngine;

// Client of Twitter (outside the game): the player is never signed in, so a post is kept and
// logged and answered as not posted.
public sealed class ZALVATIATwitterManager : MonoSingletonAuto<ZALVATIATwitterManager>
{
	static List<string> postedMessages = new List<string>();

	public static List<string> PostedMessages
	{
		get { return postedMessages; }
	}

	public static void PostMessage(string message, Action<bool> onPosted)
	{
		postedMessages.Add(message);
		Debug.Log("Twitter: not signed in, message not posted: " + message);
		if (onPosted != null)
		{
			onPosted(false);
		}
	}
}
