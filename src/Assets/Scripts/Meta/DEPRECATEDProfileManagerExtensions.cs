using System;
using System.Collections.Generic;

// What remains of the old profile calls: the server time, the card changes since the last snapshot
// and the client data upload, which now goes to the server whole once its last (empty) chunk is in.
public static class DEPRECATEDProfileManagerExtensions
{
	static readonly List<string> clientDataChunks = new List<string>();

	public static void DEPRECATEDRequestSetClientData(this ProfileManager mgr, int index, string data, ServerDataManager.ServerResponseDel del)
	{
		if (index == 0)
		{
			clientDataChunks.Clear();
		}
		if (!string.IsNullOrEmpty(data))
		{
			clientDataChunks.Add(data);
			del(false);
			return;
		}
		mgr.RequestSetClientData(clientDataChunks.ToArray(), del);
	}

	public static DateTime DEPRECATEDGetServerTime(this ProfileManager mgr)
	{
		return mgr.GetServerTime();
	}

	public static List<MetaCard> DEPRECATEDGetProfileDelta(this ProfileManager mgr)
	{
		return mgr.DeltaCards();
	}
}
