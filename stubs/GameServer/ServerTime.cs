// Stand-in for the game's meta server: times as the client's ServerTime reads them (hundredths of a tick since year 1969 as a decimal string, "Empty" for none).
using System;

namespace GameServer
{
	public static class ServerTime
	{
		public const string Empty = "Empty";

		public static string Of(DateTime time)
		{
			return (time.AddYears(-1969).Ticks * 100).ToString();
		}

		public static string Now()
		{
			return Of(DateTime.UtcNow);
		}

		public static DateTime Parse(string time)
		{
			return time == null || time == Empty || time.Length == 0 ? new DateTime(0) : new DateTime(long.Parse(time) / 100, DateTimeKind.Utc).AddYears(1969);
		}
	}
}
