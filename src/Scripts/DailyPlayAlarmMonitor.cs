/*
 * Lets listeners subscribe to daily play alarms. After a 15 second delay, the monitor polls every
 * 2 seconds and calls every listener when an alarm has recently fired. Polling is skipped while
 * there are no listeners or ProfileManager is absent or not safe to request.
 */
using UnityEngine;

public class DailyPlayAlarmMonitor : MonoSingleton<DailyPlayAlarmMonitor>
{
	public delegate void FiredAlarmDelegate();
	
	private event FiredAlarmDelegate alarmListeners;
	
	public static void AddAlarmListener(FiredAlarmDelegate del)
	{	
		// Null delegates are ignored, as are calls made when ValidInstance(true) fails.
		if(del!=null && ValidInstance(true))
			Instance.alarmListeners+=del;
	}
	
	public static void RemoveAlarmListener(FiredAlarmDelegate del)
	{
		if(del!=null && ValidInstance(true) )
			Instance.alarmListeners-=del;
	}
	
	public static bool HasRecentlyFiredAlarm()
	{
		return DailyPlayReadyNotificationTask.HasRecentlyFiredAlarm(true);
	}
	
	void Start()
	{
		InvokeRepeating("PollForFiredAlarms", 15f, 2f);
	}
	
	public override void OnDestroy()
	{
		// Clearing the event drops all subscribers when the singleton is destroyed.
		alarmListeners = null;
		base.OnDestroy();
	}
	
	private void PollForFiredAlarms()
	{
		if(alarmListeners==null ||
			!MonoSingletonAuto<ProfileManager>.ValidInstance() || 
			!MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest()) 
				return;
		
		bool fired = HasRecentlyFiredAlarm();
		
		if(fired)
			alarmListeners.Invoke();
	}
}
