/*
 * Posts local cartel chat notices when a cartel mission turns active, turns inactive, or enters
 * one of two configured time-remaining windows. Update is called repeatedly; each run that passes
 * the cartel and throttle checks inspects one mission, advancing a shared rotation index. A static
 * lookup keyed by mission UID keeps each mission's last-seen active flag and which warnings were
 * sent, so each notice fires once per change. Messages are built from text templates and handed to
 * InjectLocalMessage.
 */
using System;
using System.Collections.Generic;

public sealed class NotifyIcon_CartelMissions
{
	/// <summary>
	/// Incremented before use, so with three missions successive passes inspect indices 1, 2, 0, 1
	/// and so on.
	/// </summary>
	static int missionIndex = 0;
	static Dictionary<string, MissionState> lookup = new Dictionary<string, MissionState>();
	static bool inCheck = false;
	/// <summary>
	/// Starts at the current time so the first eligible call runs at once.
	/// </summary>
	static DateTime timeNextCheck = DateTime.Now;

	// Inject chat messages when a cartel mission starts or finishes, or shortly before a mission ends.
	public static void Update()
	{
		// We can't send messages if we aren't in a cartel.
		var missionsData = MonoSingletonAuto<MissionManager>.Instance.GetMissionData();
		if (missionsData == null || missionsData.Count == 0)
		{
			return;
		}

		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() == false ||
			MonoSingletonAuto<ProfileManager>.Instance.CartelData == null || MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers < MetaConstsManager.metaConsts.cartelMinMembersForMission)
		{
			return;
		}
		// The earlier returns leave timeNextCheck unchanged; only a completed pass moves it
		// forward.
		if (inCheck || timeNextCheck > DateTime.Now)
		{
			return;
		}
		inCheck = true;

		// Rotate through the missions in a new and exciting way.
		missionIndex = (missionIndex + 1) % missionsData.Count;
		var data = missionsData[missionIndex];
		// A mission of another display type still uses up this pass.
		if (data.GetDisplayType() == MissionData.DisplayType.Cartel)
		{
			var missionUID = data.UID();
			MissionState missionState = null;
			if (lookup.TryGetValue(missionUID, out missionState))
			{
				// Check if status changed.
				var isActive = data.Active();
				// Messages fire only when the stored flag differs from the current one: inactive
				// to active sends the active notice, active to inactive the finished notice.
				if (missionState.isActive != isActive)
				{
					missionState.isActive = isActive;
					lookup[missionUID] = missionState;

					if (isActive)
					{
						// Inject the local message, if turned on in meta consts
						if (MetaConstsManager.metaConsts.chatCartelMissionPrompt_NowActive)
						{
							string messageText = TextManager.Msg("CARTELCHAT_CustomMsg_CartelMissionNowActive");
							messageText = messageText.Replace("<MISSIONNAME>", data.Name());
							
							InjectLocalMessage(messageText);
						}
					}
					else
					{
						// Invalid now.
						if (MetaConstsManager.metaConsts.chatCartelMissionPrompt_Finished)
						{
							string messageText = TextManager.Msg("CARTELCHAT_CustomMsg_CartelMissionFinished");
							messageText = messageText.Replace("<MISSIONNAME>", data.Name());

							InjectLocalMessage(messageText);
						}
					}
				}

				// Check time only once.
				if (missionState.isActive)
				{
					// Fractional hours, e.g. 90 minutes gives 1.5, compared against inclusive min
					// and max bounds from meta consts.
					TimeSpan span = data.EndTime().SpanToServer();
					float hoursUntilMissionFinish = (float)(span.TotalHours);
					if (MetaConstsManager.metaConsts.chatCartelMissionPrompt_1Hour && missionState.sentWarning1hour == false && 
						 hoursUntilMissionFinish >= MetaConstsManager.metaConsts.chatCartelMissionPrompt_1Hour_min && hoursUntilMissionFinish <= MetaConstsManager.metaConsts.chatCartelMissionPrompt_1Hour_max)
					{
						// The flag is set before sending, so this warning is not sent again for
						// this mission.
						missionState.sentWarning1hour = true;
						lookup[missionUID] = missionState;

						string messageText = TextManager.Msg("CARTELCHAT_CustomMsg_CartelMissionTimeWarning_1h");
						messageText = messageText.Replace("<MISSIONNAME>", data.Name());

						InjectLocalMessage(messageText);
					}
					if (MetaConstsManager.metaConsts.chatCartelMissionPrompt_12Hour && missionState.sentWarning12hour == false && 
						 hoursUntilMissionFinish >= MetaConstsManager.metaConsts.chatCartelMissionPrompt_12Hour_min && hoursUntilMissionFinish <= MetaConstsManager.metaConsts.chatCartelMissionPrompt_12Hour_max)
					{
						missionState.sentWarning12hour = true;
						lookup[missionUID] = missionState;

						string messageText = TextManager.Msg("CARTELCHAT_CustomMsg_CartelMissionTimeWarning_12h");
						messageText = messageText.Replace("<MISSIONNAME>", data.Name());

						InjectLocalMessage(messageText);
					}
				}
			}
			else
			{
				// A first sighting only records the active flag and sends nothing, so a mission
				// already active when first seen gets no active notice, though its time warnings
				// can come on later passes.
				missionState = new MissionState();
				missionState.isActive = data.Active();
				lookup.Add(missionUID, missionState);
			}
		}

		// Throttles the rotation to at most one mission every 0.1 seconds.
		timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(0.1);
		inCheck = false;
	}

	private sealed class MissionState
	{
		public bool isActive;
		public bool sentWarning1hour;
		public bool sentWarning12hour;
	}

	private static void InjectLocalMessage(string messageText)
	{
		// Wraps the text as a single-string CartelAutomatic message with no recipient, stamped
		// with the profile's server time, and passes it to the cartel chat manager.
		MetaChatMessage msg = new MetaChatMessage();
		msg.InternalID = string.Empty;
		msg.TimeStamp =  new ServerTime(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
		msg.MsgType = MetaChatType.CartelAutomatic;
		msg.Strs = new MetaUTF8String[1] {new MetaUTF8String(messageText)};
		msg.Recip = null;

		MonoSingletonAuto<ChatCartelManager>.Instance.InjectLocalMessage(msg);
	}
}
