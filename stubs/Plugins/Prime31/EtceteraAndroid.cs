// Stand-in for Prime31's EtceteraAndroid: alerts answer through EtceteraAndroidManager's events; local notifications are kept until cancelled or delivered (when due) by checkForNotifications.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EtceteraAndroid
{
	private class ScheduledNotification
	{
		public DateTime DueUtc;
		public string Title;
		public string ExtraData;
	}

	private static readonly Dictionary<int, ScheduledNotification> scheduled = new Dictionary<int, ScheduledNotification>();

	public static void showAlert(string title, string message, string positiveButton)
	{
		showAlert(title, message, positiveButton, string.Empty);
	}

	// An alert without a positive button is answered as cancelled.
	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		Debug.Log("EtceteraAndroid alert: " + title + ": " + message);
		EtceteraAndroidManager.AnswerAlert(positiveButton);
	}

	public static void openReviewPageInPlayStore(bool openWhenReady)
	{
		Debug.Log("EtceteraAndroid: no Play Store on this player to open the review page in");
	}

	public static void scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
	{
		scheduled[requestCode] = new ScheduledNotification { DueUtc = DateTime.UtcNow.AddSeconds(secondsFromNow), Title = title, ExtraData = extraData };
	}

	public static void cancelNotification(int requestCode)
	{
		scheduled.Remove(requestCode);
	}

	// Hands the notifications that are due to notificationReceivedEvent, as if the player had opened them, and forgets them.
	public static void checkForNotifications()
	{
		DateTime now = DateTime.UtcNow;
		foreach (KeyValuePair<int, ScheduledNotification> due in scheduled.Where(n => n.Value.DueUtc <= now).OrderBy(n => n.Value.DueUtc).ToList())
		{
			scheduled.Remove(due.Key);
			Debug.Log("EtceteraAndroid notification: " + due.Value.Title);
			EtceteraAndroidManager.ReceiveNotification(due.Value.ExtraData);
		}
	}
}
