using System;
using System.Collections.Generic;
using LitJson;

// The gacha card events (HeistCardEvents.JSON) and the schedule that says which one runs when (HeistCardEventSchedule.JSON).
public class CardEventManager : MonoSingletonAuto<CardEventManager>
{
	private List<CardEventItem> eventItems = new List<CardEventItem>();
	private List<CardEventScheduleItem> scheduleItems = new List<CardEventScheduleItem>();

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistCardEvents.JSON", delegate(string data)
		{
			try
			{
				eventItems = JsonMapper.ToObject<List<CardEventItem>>(data);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		});
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistCardEventSchedule.JSON", delegate(string data)
		{
			try
			{
				scheduleItems = JsonMapper.ToObject<List<CardEventScheduleItem>>(data);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		});
	}

	public CardEventItem ScheduledEventItem()
	{
		DateTime endTime;
		return ScheduledEventItem(out endTime);
	}

	// The event running now by the schedule; between scheduled events the first event item (the standing one) runs until the next starts.
	public CardEventItem ScheduledEventItem(out DateTime endTime)
	{
		DateTime now = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		DateTime nextStart = DateTime.MaxValue;
		foreach (CardEventScheduleItem scheduled in scheduleItems)
		{
			DateTime start = scheduled.StartDate().Time();
			DateTime end = start.AddMinutes(scheduled.TotalMinutes());
			if (start <= now && now < end)
			{
				CardEventItem item = FindEventItem(scheduled.friendlyID);
				if (item != null)
				{
					endTime = end;
					return item;
				}
			}
			else if (start > now && start < nextStart)
			{
				nextStart = start;
			}
		}

		endTime = nextStart;
		return eventItems.Count > 0 ? eventItems[0] : null;
	}

	private CardEventItem FindEventItem(string friendlyID)
	{
		return eventItems.Find(x => x.friendlyID == friendlyID);
	}
}
