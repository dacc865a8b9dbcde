using System;
using System.Collections.Generic;
using UnityEngine;

// The player's cartel chat, kept up to date from the server (ProfileManager.cartelChat): it polls
// quickly while the chat is viewed and slowly while it is only monitored, hands the chat screen the
// messages that came, changed and went since it last looked (UpdateCounter tells it something
// changed), and knows whether there are messages newer than the newest one shown (Sync).
public sealed class ChatCartelManager : MonoSingletonAuto<ChatCartelManager>
{
	public enum Mode
	{
		Monitoring,
		Viewing,
	}

	Mode mode = Mode.Monitoring;
	bool requestInFlight;
	float nextRequestTime;
	DateTime lastSyncTime = DateTime.MinValue;

	public int UpdateCounter { get; private set; }
	public List<MetaChatMessage> AllMessages { get; private set; }
	public List<MetaChatMessage> NewMessages { get; private set; }
	public List<MetaChatMessage> ModMessages { get; private set; }
	public List<MetaChatMessage> DelMessages { get; private set; }
	public List<MetaChatMessage> AllLocalMessages { get; private set; }
	public List<MetaChatMessage> NewLocalMessages { get; private set; }

	void Awake()
	{
		AllMessages = new List<MetaChatMessage>();
		AllLocalMessages = new List<MetaChatMessage>();
		ClearMessageDeltas();
	}

	public void SetMode(Mode newMode)
	{
		mode = newMode;
		nextRequestTime = Time.realtimeSinceStartup;
	}

	public void Update()
	{
		if (Time.realtimeSinceStartup >= nextRequestTime)
		{
			RequestUpdate();
		}
	}

	public void RequestUpdate()
	{
		ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
		if (requestInFlight || MetaConstsManager.metaConsts == null || profileManager.GetProfile() == null || !profileManager.GetProfile().CartelUID.Valid())
		{
			return;
		}

		requestInFlight = true;
		int interval = mode == Mode.Viewing ? MetaConstsManager.metaConsts.chatCartelMessagesRefreshInterval : MetaConstsManager.metaConsts.chatNewPostCheckInterval;
		nextRequestTime = Time.realtimeSinceStartup + Mathf.Max(1, interval);
		profileManager.RequestCartelChatGetAll(MetaConstsManager.metaConsts.chatCartelMaxMessageCount_v2, delegate(bool errorOccurred)
		{
			requestInFlight = false;
			if (errorOccurred)
			{
				return;
			}
			MetaChatCache cartelChat = MonoSingletonAuto<ProfileManager>.Instance.cartelChat;
			AllMessages = cartelChat.messages;
			NewMessages.AddRange(cartelChat.newMessages);
			ModMessages.AddRange(cartelChat.modMessages);
			DelMessages.AddRange(cartelChat.delMessages);
			if (cartelChat.newMessages.Count > 0 || cartelChat.modMessages.Count > 0 || cartelChat.delMessages.Count > 0)
			{
				UpdateCounter++;
			}
		});
	}

	public void InjectLocalMessage(MetaChatMessage message)
	{
		AllLocalMessages.Add(message);
		NewLocalMessages.Add(message);
		UpdateCounter++;
	}

	// The chat screen has shown the messages up to timeStamp.
	public void Sync(ServerTime timeStamp)
	{
		if (timeStamp != null && timeStamp.Time() > lastSyncTime)
		{
			lastSyncTime = timeStamp.Time();
		}
	}

	public bool GetHasPending()
	{
		foreach (MetaChatMessage message in AllMessages)
		{
			if (message.TimeStamp != null && message.TimeStamp.Time() > lastSyncTime)
			{
				return true;
			}
		}
		return false;
	}

	// Forgets every message (e.g. on joining another cartel) so that the next update brings them all again.
	public void ClearAllMessages()
	{
		MetaChatCache cartelChat = MonoSingletonAuto<ProfileManager>.Instance.cartelChat;
		cartelChat.chatHash = string.Empty;
		cartelChat.messages = new List<MetaChatMessage>();
		AllMessages = new List<MetaChatMessage>();
		AllLocalMessages.Clear();
		ClearMessageDeltas();
		lastSyncTime = DateTime.MinValue;
		UpdateCounter++;
	}

	public void ClearMessageDeltas()
	{
		NewMessages = new List<MetaChatMessage>();
		ModMessages = new List<MetaChatMessage>();
		DelMessages = new List<MetaChatMessage>();
		NewLocalMessages = new List<MetaChatMessage>();
	}
}
