using UnityEngine;

/*
	Extra fields needed for client operations.
*/

public sealed class TrackPlayerInfoEx
{
	/// <summary>
	/// Pairs a TrackPlayerInfo with state kept only on the client.
	/// </summary>
	public TrackPlayerInfo tpi;
	public float runningTime = 0.0f;
}
