// Stand-in for Prime31's EtceteraAndroidManager: raises the Etcetera plugin's events; an alert is answered on the next frame with its positive button, as no one is there to press another.
using System;
using System.Collections.Generic;
using Prime31;

public class EtceteraAndroidManager : AbstractManager
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;
	public static event Action<string> notificationReceivedEvent;

	private static readonly Queue<string> pendingAlertAnswers = new Queue<string>();

	internal static void AnswerAlert(string buttonText)
	{
		Initialize<EtceteraAndroidManager>();
		pendingAlertAnswers.Enqueue(buttonText);
	}

	internal static void ReceiveNotification(string extraData)
	{
		if (notificationReceivedEvent != null)
		{
			notificationReceivedEvent(extraData);
		}
	}

	private void Update()
	{
		while (pendingAlertAnswers.Count > 0)
		{
			string buttonText = pendingAlertAnswers.Dequeue();
			if (string.IsNullOrEmpty(buttonText))
			{
				if (alertCancelledEvent != null)
				{
					alertCancelledEvent();
				}
			}
			else if (alertButtonClickedEvent != null)
			{
				alertButtonClickedEvent(buttonText);
			}
		}
	}
}
