using System;
using UnityEngine;

// The player's inbox (post box): while monitoring it checks the server every
// MetaConsts.chatNewPostCheckInterval seconds; UpdateCounter tells the inbox screen new messages
// came, and messages newer than the last Sync are unread.
public sealed class ChatInboxManager : MonoSingletonAuto<ChatInboxManager>
{
	public enum Mode
	{
		Disabled,
		Monitoring,
	}

	public static int UnreadMessageCount { get; private set; }

	Mode mode = Mode.Monitoring;
	bool requestInFlight;
	float nextRequestTime;
	DateTime lastSyncTime = DateTime.MinValue;

	public int UpdateCounter { get; private set; }

	public void SetMode(Mode newMode)
	{
		mode = newMode;
		nextRequestTime = Time.realtimeSinceStartup;
	}

	public void Update()
	{
		if (mode == Mode.Monitoring && Time.realtimeSinceStartup >= nextRequestTime)
		{
			RequestUpdate();
		}
	}

	public void RequestUpdate()
	{
		ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
		if (requestInFlight || MetaConstsManager.metaConsts == null || profileManager.GetProfile() == null)
		{
			return;
		}

		requestInFlight = true;
		nextRequestTime = Time.realtimeSinceStartup + Mathf.Max(1, MetaConstsManager.metaConsts.chatNewPostCheckInterval);
		profileManager.RequestPostBox(delegate(bool errorOccurred)
		{
			requestInFlight = false;
			if (!errorOccurred)
			{
				CountUnread();
				UpdateCounter++;
			}
		});
	}

	// Every message in the inbox has been seen.
	public void Sync()
	{
		foreach (MetaMessage message in MonoSingletonAuto<ProfileManager>.Instance.GetMessages())
		{
			if (message.TimeStamp != null && message.TimeStamp.Time() > lastSyncTime)
			{
				lastSyncTime = message.TimeStamp.Time();
			}
		}
		UnreadMessageCount = 0;
	}

	public bool GetHasPending()
	{
		return UnreadMessageCount > 0;
	}

	void CountUnread()
	{
		int unread = 0;
		foreach (MetaMessage message in MonoSingletonAuto<ProfileManager>.Instance.GetMessages())
		{
			if (message.TimeStamp != null && message.TimeStamp.Time() > lastSyncTime)
			{
				unread++;
			}
		}
		UnreadMessageCount = unread;
	}
}
