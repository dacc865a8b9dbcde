using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The analytics service's client. The service is outside the game: each event is logged and kept
// (Events) with the common payload merged in.
public sealed class ZALVATIAAnalyticsManager : MonoSingletonAuto<ZALVATIAAnalyticsManager>
{
	public sealed class AnalyticsEvent
	{
		public string name;
		public DateTime time;
		public Dictionary<string, object> payload;
	}

	public static readonly string BundleVersion = "1.0.0";

	static Dictionary<string, object> commonPayload = new Dictionary<string, object>();
	static List<AnalyticsEvent> events = new List<AnalyticsEvent>();

	public static Dictionary<string, object> CommonPayload
	{
		get { return commonPayload; }
	}

	public static List<AnalyticsEvent> Events
	{
		get { return events; }
	}

	public static void LogEvent(string eventName, Dictionary<string, object> data, DateTime time)
	{
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.name = eventName;
		analyticsEvent.time = time;
		analyticsEvent.payload = new Dictionary<string, object>(commonPayload);
		if (data != null)
		{
			foreach (KeyValuePair<string, object> pair in data)
			{
				analyticsEvent.payload[pair.Key] = pair.Value;
			}
		}
		events.Add(analyticsEvent);
		Debug.Log("Analytics event " + eventName + " at " + ToISO8601(time) + " (" + analyticsEvent.payload.Count + " values)");
	}

	public static string GetDeviceModel()
	{
		return SystemInfo.deviceModel;
	}

	public static string GetCountry()
	{
		try
		{
			return RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}
		catch (ArgumentException)
		{
			return string.Empty;
		}
	}

	public static string FixNull(string value)
	{
		return value ?? string.Empty;
	}

	public static DateTime SetTimeZero(DateTime time)
	{
		return time.Date;
	}

	public static string ToISO8601(DateTime time)
	{
		return time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
	}

	public static float TimeSpanAsSecs(TimeSpan span)
	{
		return (float)span.TotalSeconds;
	}

	public static float TimeSpanAsMins(TimeSpan span)
	{
		return (float)span.TotalMinutes;
	}
}
