using System;

// One day of the daily login ("make it rain") rewards as the menus show it: an upcoming day
// (start time, note denomination and seconds to collect, from the day's data) or a completed
// day read back from the cached result "day|cash|special|denomination".
public sealed class DailyLoginDisplay
{
	public int day;
	public int denomination;
	public int timeSeconds;
	public ServerTime startTime;
	public bool completed;

	private int cashRewarded;

	public DailyLoginDisplay(ServerTime startTime, MakeItRainData data)
	{
		this.startTime = startTime;
		day = data.day;
		denomination = data.cashValue;
		timeSeconds = data.seconds;
		completed = false;
	}

	public DailyLoginDisplay(string cachedResult)
	{
		string[] parts = (cachedResult ?? string.Empty).Split('|');
		int.TryParse(parts[0], out day);
		if (parts.Length > 1)
		{
			int.TryParse(parts[1], out cashRewarded);
		}
		if (parts.Length > 3)
		{
			int.TryParse(parts[3], out denomination);
		}
		completed = true;
	}

	public int CashRewarded()
	{
		return cashRewarded;
	}

	// Not collected yet and not open yet.
	public bool Pending()
	{
		return !completed && startTime != null && startTime.IsInTheFuture();
	}

	public TimeSpan TimeTillStart()
	{
		if (startTime == null)
		{
			return TimeSpan.Zero;
		}
		TimeSpan span = startTime.SpanToServer();
		return span > TimeSpan.Zero ? span : TimeSpan.Zero;
	}
}
