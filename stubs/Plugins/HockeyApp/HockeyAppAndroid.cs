// Stand-in for the HockeyApp SDK's HockeyAppAndroid: there is no feedback screen to show on this player.
using UnityEngine;

public static class HockeyAppAndroid
{
	public static void ShowFeedbackActivity()
	{
		Debug.Log("HockeyAppAndroid: no feedback activity on this player");
	}
}
