using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This singleton class provides a central system for scheduling, canceling, and hearing about local push notifications.
/// It supports deferred scheduling of notifications, meaning programmers can schedule tasks to be scheduled when convenient.
/// Tasks are then prepared for scheduling when the app is sent into the background / suspended.
/// </summary>
public sealed class ZALVATIANotificationManager : MonoSingletonAuto<ZALVATIANotificationManager>
{
	
	#region --Inner Definitions
	
	/// <summary>
	/// Delegate notifier that fires when a local notification has been received
	/// </summary>
	/// <param name="n">the notification that was received</param>
	public delegate void NotificationReceivedDelegate(ZALVATIANotification n);
	
	/// <summary>
	/// Delegate notifier that gives clients the chance to schedule local notifications, right before
	/// the app is paused (scheduling based on pause).
	/// </summary>
	public delegate void NotificationSchedulerDelegate(ZALVATIANotificationManager mgr);

	#endregion
	
	#region --Vars
	
	/// <summary>
	/// Managed event notifiers
	/// </summary>
	private event NotificationReceivedDelegate notificationListeners;
	private event NotificationSchedulerDelegate schedulerListeners;
	
	/// <summary>
	/// The platform implementation for scheduling notifications
	/// </summary>
	private INotificationHandler impl;
	
	/// <summary>
	/// When true, prevents any notifications from being delivered
	/// </summary>
	private bool suppressNotificationDispatch;
	
	/// <summary>
	/// When true, all incoming notifications over time are erased
	/// </summary>
	private bool killIncomingNotifications;
	
	/// <summary>
	/// A list of deferred notification tasks that are scheduled with the platform-implemented handler
	/// </summary>
	private List<ZALVATIANotificationTask> tasks = new List<ZALVATIANotificationTask>( 16 );
	
	/// <summary>
	/// A queue of received notifications waiting to be dispatched
	/// </summary>
	private Queue<ZALVATIANotification> notifications = new Queue<ZALVATIANotification>( 8 );
	
	/// <summary>
	/// Indicates when the app has been paused
	/// </summary>
	private bool appSuspended;
	
	#endregion
	
	#region --Init and Monobehaviour
	
	/// <summary>
	/// Initializes platform implementation and registers itself as a push notification listener
	/// </summary>
	private void Awake()
	{
		// Order matters: impl must exist before dispatch, plugin registration or the tasks touch
		// it. Dispatch is suppressed without discarding, so notifications arriving before Start
		// stay queued. Tasks are created last because OnTaskAdded can add components to this
		// object.
		SetNotificationPlatformHandler();
		StopNotificationDispatch( false );
		RegisterPluginListeners();
		CreateDeferredNotificationTasks();
	}
	
	/// <summary>
	/// Kicks off platform implementation initialization, clears any notification badge counts, and forces
	/// notification dispatching to ignore incoming notifications recorded before the current app start
	/// and stop ignoring notifications that arrive at app start
	/// </summary>
	private void Start()
	{
		// OnStart checks for pending notifications while dispatch is still suppressed, so they are
		// queued. Update delivers them once dispatch resumes. All scheduled notifications are then
		// cancelled and rescheduled at the next pause.
		if ( impl != null ) impl.OnStart();
		ResumeNotificationDispatch();
		CancelAllScheduledLocalNotifications();
	}
	
	/// <summary>
	/// Notifies the event system that the app has been swapped into and out of views
	/// </summary>
	/// <param name="pauseStatus">true if pausing, false if resuming</param>
	public void OnApplicationPause( bool pauseStatus )
	{
		// Track our suspension state
		appSuspended = pauseStatus;
		
		// On pause, notifications are scheduled from the current game state. On resume, all of
		// them are cancelled, so none fires while the app is in front. Cancelling runs before the
		// handler checks for notifications received while paused.
		if ( appSuspended )
		{
			if ( impl != null ) impl.OnApplicationPaused();
			ScheduleNotificationTasks();
		}
		else
		{
			CancelAllScheduledLocalNotifications();
			if ( impl != null ) impl.OnApplicationResumed();
		}
	}
	
	public void OnApplicationQuit()
	{
		/*
			Because the app will suspend before quitting, we usually lose the opportunity to
			schedule notifications, since we schedule them at app-suspension time.
		
			We can still track some final notifications, in the same manner as above, IF the
			application still views itself as being unsuspended.
		*/
		
		if (appSuspended == false)
		{
			// Guarded by the suspension flag, so a quit that follows a pause does not schedule the
			// same tasks a second time.
			OnApplicationPause( true );
		}
	}
	
	/// <summary>
	/// Drives platform implementation updates and dispatches queued notifications
	/// </summary>
	private void Update()
	{
		if ( impl != null ) impl.OnUpdate();
		if ( !suppressNotificationDispatch ) DispatchQueuedNotifications();
	}

	#endregion

	#region --Scheduling and Manipulation
	
	/// <summary>
	/// Schedule a notification to be presented to the player after a certain amount of time
	/// This method supports correct scheduling across time-zone changes
	/// </summary>
	/// <param name="userId">an ID referring to the notification</param>
	/// <param name="secondsFromNow">the number of seconds in the future to schedule the notification</param>
	/// <param name="bodyText">the text that should appear as the message of the notification</param>
	/// <param name="actionText">localization text for action or emotional tone conveyed by the notification</param>
	/// <param name="userInfo">a dictionary of key-values returned when the described notification fires</param>
	public int ScheduleLocalNotification( string userId, double secondsFromNow, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false )
	{
		// The logged time is local and for display only; the handler is given the relative
		// seconds.
		Debug.Log( "[ZALVATIANotificationManager] ScheduleLocalNotification(" + userId + ") <" + bodyText + "> @ " + System.DateTime.Now.AddSeconds( secondsFromNow ).ToString() );
		// Returns -1 when there is no platform handler; handler IDs start at 0.
		return ( impl != null ) ?
		impl.ScheduleLocalNotification( userId, secondsFromNow, bodyText, actionText, userInfo, badgeCount, textAlreadyLocalised ) :
		-1;
	}
	
	/// <summary>
	/// Schedule a notification to be shown to the player right now (but in the game process's background)
	/// </summary>
	public void ScheduleLocalNotificationNow( string userId, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false )
	{
		Debug.Log( "[ZALVATIANotificationManager] ScheduleLocalNotificationNow(" + userId + ") <" + bodyText + ">" );
		if ( impl != null ) impl.ScheduleLocalNotificationNow( userId, bodyText, actionText, userInfo, badgeCount, textAlreadyLocalised );
	}

	/// <summary>
	/// Cancels a notification that was scheduled previously
	/// </summary>
	/// <param name="id">the id of the notification given when it was scheduled</param>
	public void CancelScheduledLocalNotification( int id )
	{
		if ( impl != null ) impl.CancelScheduledLocalNotification(id);
	}
	
	/// <summary>
	/// Cancels all notifications that were scheduled previously
	/// </summary>
	public void CancelAllScheduledLocalNotifications()
	{
		if ( impl != null ) impl.CancelAllScheduledLocalNotifications();
	}
	
	#endregion

	#region --Event Notifiers / Protocol

	/// <summary>
	/// Registers a callback to be notified when a local notification has been received
	/// </summary>
	/// <param name="del">the callback to fire when a local notification has been received</param>
	public void AddNotificationListener( NotificationReceivedDelegate del )
	{
		if ( del != null ) notificationListeners += del;
	}
	
	/// <summary>
	/// Removes a previously registered notification callback
	/// </summary>
	/// <param name="del">the callback to remove from the notification system</param>
	public void RemoveNotificationListener( NotificationReceivedDelegate del )
	{
		if ( del != null ) notificationListeners -= del;
	}
	
	/// <summary>
	/// Registers a callback to be called when the app is being suspended in order to handle schedling notifications
	/// </summary>
	/// <param name="del">the callback to fire when the app has been paused</param>
	public void AddPreScheduleNotificationListener( NotificationSchedulerDelegate del )
	{
		if ( del != null ) schedulerListeners += del;
	}
	
	/// <summary>
	/// Removes a previously registered callback that was interested in scheduling notifications at app-suspension time.
	/// </summary>
	/// <param name="del">the callback to remove from the notification system</param>
	public void RemovePreScheduleNotificationListener( NotificationSchedulerDelegate del )
	{
		if ( del != null ) schedulerListeners -= del;
	}
	
	/// <summary>
	/// Controls the ability of notification listeners to be informed about incoming notifications.
	/// Automatically called at app-startup to prevent notifications that are stale by a few seconds at best and
	/// and up to a year at worst.
	/// </summary>
	/// <param name="killIncomingNotifications">when true, erase incoming notifications</param>
	public void StopNotificationDispatch( bool killIncomingNotifications )
	{
		suppressNotificationDispatch = true;
		// While kill is set, the queue is emptied now and EnqueueZALVATIANotification drops new
		// arrivals until ResumeNotificationDispatch clears the flag. With kill off, arrivals keep
		// queuing but are not delivered.
		this.killIncomingNotifications = killIncomingNotifications;
		if ( killIncomingNotifications ) notifications.Clear();
	}
	
	/// <summary>
	/// Resumes the broadcasting of notifications and sets flags to prevent any incoming notifications from being
	/// erased at future points in time. Used after app startup to begin listening to incoming notifications, but
	/// gives us hindsight if we want to stop listening at a later point in time.
	/// </summary>
	public void ResumeNotificationDispatch()
	{
		suppressNotificationDispatch = false;
		killIncomingNotifications = false;
	}
	
	/// <summary>
	/// Place an incoming local or remote notification on the queue.
	/// Does nothing if notifications have been told to be ignored by the program.
	/// </summary>
	/// <param name="type">the notification type</param>
	/// <param name="didResumeApp">true if the player resumed the app by tapping on the notification</param>
	/// <param name="userInfo">the notification's attached payload, a dictionary of key-values</param>
	public void EnqueueZALVATIANotification( ZALVATIANotification.Type type, bool didResumeApp, Dictionary<string, string> userInfo )
	{
		if ( !killIncomingNotifications )
		{
			ZALVATIANotification n = new ZALVATIANotification( type, didResumeApp, userInfo );
			notifications.Enqueue( n );
		}
	}
	
	/// <summary>
	/// Nudges incoming notifications when notifications are being listened for. If notifications are being listened for
	/// but no active notification listeners are registered, the queue is emptied since notifications are effectively ignored.
	/// </summary>
	private void DispatchQueuedNotifications()
	{
		// With no listeners, the queue is emptied so the loop below never invokes a null event.
		// Dequeued notifications that cannot be dispatched are dropped, not requeued.
		if ( killIncomingNotifications || notificationListeners == null )
		{
			notifications.Clear();
		}
		
		while ( notifications.Count > 0 )
		{
			ZALVATIANotification n = notifications.Dequeue();
			
			if ( n.CanBeDispatched() )
			{
				notificationListeners( n );
			}
		}
		
	}
	
	/// <summary>
	/// Invoke tasks that want to schedule notifications and perform scheduling on the notification queue as a whole
	/// when the app enters the background.
	/// </summary>
	private void ScheduleNotificationTasks()
	{
		// Order is tasks, then pre-schedule listeners, then the handler's completion hook, so the
		// hook runs after every notification of this pause has been scheduled.
		foreach ( var t in tasks ) if ( t.CanBeScheduled() ) t.Schedule(this);
		
		if ( schedulerListeners != null)
		{
			schedulerListeners(this);
		}
		
		if ( impl != null )
		{
			impl.OnScheduledNotificationTasksDone();
		}
	}
	
	#endregion
	
	#region --Deferred Notification Tasks
	
	/// <summary>
	/// Build a collection of objects that are interested in scheduling their own notifications
	/// </summary>
	private void CreateDeferredNotificationTasks()
	{
		AddTask( new HealthRestoredNotificationTask() );
		AddTask( new NotPlayedRecentlyNotificationTask() );
		AddTask( new PlotFinishedNotificationTask() );
		AddTask( new JobReadyNotificationTask() );
		AddTask( new DailyPlayReadyNotificationTask() );
	}
	
	private void AddTask( ZALVATIANotificationTask t )
	{
		if ( t != null )
		{
			// Tasks are scheduled in the order they were added.
			tasks.Add( t );
			t.OnTaskAdded( this );
		}
	}
	
	#endregion
	
	#region --Platform Support
	
	/// <summary>
	/// Create a platform-implementation of our system and obtain an instance to it
	/// </summary>
	private void SetNotificationPlatformHandler()
	{
		impl = null;
		impl = new ZALVATIANotificationManager_android( this );
	}
	
	/// <summary>
	/// Calls the platform implementation to register ourselves as a point-of-contact for platform-implemented
	/// etc callback
	/// </summary>
	private void RegisterPluginListeners()
	{
		if ( impl != null ) impl.RegisterPluginListeners();
	}

	#endregion
	
	#region --Utilities
	
	/// <summary>
	/// Converts a Json dictionary
	/// </summary>
	/// <param name="data">ditionary provided by the Json library</param>
	/// <returns>a dictionary of key-value strings</returns>
	private Dictionary<string, string> ConvertToZALVATIAUserInfo( object data )
	{
		// Returns null both for null input and for anything that is not a string-to-object
		// dictionary. Values are stored in their ToString form.
		if ( data == null )
		{
			return null;
		}
		
		Dictionary<string, object> dataDict = data as Dictionary<string, object>;
		if ( dataDict == null )
		{
			return null;
		}
		
		// Capacity falls back to 8 only for an empty source.
		int initialCap = 8;
		if ( dataDict.Count > 0 ) initialCap = dataDict.Count;
		
		Dictionary<string, string> output = new Dictionary<string, string>( initialCap );
		
		foreach ( var pair in dataDict )
		{
			output[pair.Key] = pair.Value.ToString();
		}
		
		return output;
	}
	
	private Dictionary<string, string> ConvertToZALVATIAUserInfo( System.Collections.IDictionary dataDict )
	{
		if ( dataDict == null )
		{
			return null;
		}
		
		int initialCap = 8;
		if ( dataDict.Count > 0 ) initialCap = dataDict.Count;
		
		Dictionary<string, string> output = new Dictionary<string, string>( initialCap );
		
		// Each key is cast to string by the foreach.
		foreach ( string key in dataDict.Keys )
		{
			output[key] = dataDict[key].ToString();
		}
		
		return output;
	}
	#endregion
	
	#region --Notification Implementations
	public interface INotificationHandler
	{
		void RegisterPluginListeners();
		void OnStart();
		void OnUpdate();
		void OnApplicationPaused();
		void OnApplicationResumed();
		void OnScheduledNotificationTasksDone();
		int ScheduleLocalNotification( string userId, double secondsFromNow, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false );
		void ScheduleLocalNotificationNow( string userId, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false );
		void CancelScheduledLocalNotification( int id );
		void CancelAllScheduledLocalNotifications();
	}
	
	public sealed class ZALVATIANotificationManager_android : INotificationHandler
	{
		private ZALVATIANotificationManager mgr;
		private NID nidFactory = new NID();
		private string smallNotifIcon;
		private string largeNotifIcon;

		public ZALVATIANotificationManager_android( ZALVATIANotificationManager mgr )
		{
			this.mgr = mgr;
			smallNotifIcon = "ic_stat_notify_agb";
			largeNotifIcon = null;
		}
	
		public void RegisterPluginListeners()
		{
			// Received notifications reach the manager only through this subscription, which Awake
			// makes once.
			EtceteraAndroidManager.notificationReceivedEvent += OnLocalNotificationReceived;
		}
	
		public void OnStart()
		{
			EtceteraAndroid.checkForNotifications();
		}
	
		public void OnUpdate()
		{
		}
	
		public void OnApplicationPaused()
		{
		}
	
		public void OnApplicationResumed()
		{
			EtceteraAndroid.checkForNotifications();
		}
	
		public void OnScheduledNotificationTasksDone()
		{
		}
	
		public int ScheduleLocalNotification( string userId, double secondsFromNow, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false )
		{
			int nid = nidFactory.GetNextID();

			if ( !textAlreadyLocalised )
			{
				// A string is replaced only when TextManager has a message for it; otherwise it is
				// used verbatim as the text.
				if ( TextManager.GetHasMessage( bodyText ) ) bodyText = TextManager.Msg( bodyText );
				if ( TextManager.GetHasMessage( actionText ) ) actionText = TextManager.Msg( actionText );
			}
			
			// The caller's dictionary is modified: "ID" and "NID" are written into it and
			// overwrite any keys of the same name.
			if ( userInfo == null ) userInfo = new Dictionary<string, string>(8);
			userInfo["ID"] = userId;
			userInfo["NID"] = nid.ToString();
			string userInfoJson = ConvertUserInfoToJson(userInfo);
			// The seconds are truncated toward zero by the cast; 90.7 seconds schedules at 90. The
			// NID doubles as the platform notification ID, which is what
			// CancelScheduledLocalNotification takes.
			EtceteraAndroid.scheduleNotification( (long)secondsFromNow, GetTitleText(), bodyText, bodyText, userInfoJson, smallNotifIcon, largeNotifIcon, nid );

			return nid;
		}
		
		public void ScheduleLocalNotificationNow( string userId, string bodyText, string actionText, Dictionary<string, string> userInfo, int badgeCount = 0, bool textAlreadyLocalised = false )
		{
			int nid = nidFactory.GetNextID();

			if ( !textAlreadyLocalised )
			{
				if ( TextManager.GetHasMessage( bodyText ) ) bodyText = TextManager.Msg( bodyText );
				if ( TextManager.GetHasMessage( actionText ) ) actionText = TextManager.Msg( actionText );
			}
			
			if ( userInfo == null ) userInfo = new Dictionary<string, string>(8);
			userInfo["ID"] = userId;
			userInfo["NID"] = nid.ToString();
			string userInfoJson = ConvertUserInfoToJson(userInfo);
			// Zero delay schedules the notification to fire immediately.
			EtceteraAndroid.scheduleNotification( (long)0.0, GetTitleText(), bodyText, bodyText, userInfoJson, smallNotifIcon, largeNotifIcon, nid );
		}
		
		public void CancelScheduledLocalNotification( int id )
		{
			EtceteraAndroid.cancelNotification(id);
		}
	
		public void CancelAllScheduledLocalNotifications()
		{
			// Cancels every ID from 0 up to the last one issued, then restarts numbering at 0.
			// Once the reset has saved -1, a further cancel-all cancels nothing until a new ID is
			// issued.
			CancelNotifications( 0, nidFactory.GetLastUsedID() );
			nidFactory.ResetID();
		}
		
		private string GetTitleText()
		{
			// When no message exists for the key, the key itself is shown as the title.
			string titleKey = "NOTIF_Default_Title";
			if ( TextManager.GetHasMessage( titleKey ) )
			{
				return TextManager.Msg( titleKey );
			}
			else
			{
				return titleKey;
			}
		}
		
		private void CancelNotifications(int fromId, int toId)
		{
            for (int id = fromId; id <= toId; id++)
            {
				CancelScheduledLocalNotification(id);
			}
		}

        private string ConvertUserInfoToJson(Dictionary<string, string> userInfo)
        {
            string json = string.Empty;
            if (userInfo != null)
            {
                json = LitJson.JsonMapper.ToJson(userInfo);
            }
            return json;
        }

        private Dictionary<string, string> ConvertJsonToUserInfo(string json)
        {
            Dictionary<string, string> userInfo = null;
            try
            {
                // Null, empty or unparsable JSON yields a null dictionary; parse errors are
                // swallowed, so the notification is still queued with no payload.
                if (!string.IsNullOrEmpty(json))
                {
                    userInfo = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(json);
                }
            }
            catch (System.Exception)
            {
            }
            return userInfo;
        }

        private void OnLocalNotificationReceived(string userInfoJson)
        {
			bool didResumeApp = false;
            Dictionary<string, string> userInfo = ConvertJsonToUserInfo(userInfoJson);
			// Notifications from this handler always report that they did not resume the app.
			mgr.EnqueueZALVATIANotification( ZALVATIANotification.Type.Local, didResumeApp, userInfo );
        }

		/// <summary>
		/// Only lastUsedID is persisted, under "LastUsedNID"; nextID starts at 0 in every new
		/// instance. A value of -1 means no ID is in use, so the cancel loop built on it runs zero
		/// times.
		/// </summary>
		private sealed class NID
		{
			int nextID;
			int lastUsedID =  -1;
			
			public NID()
			{
			}
			
			public int GetNextID()
			{
				// Each issued ID is saved right away, so a crash or kill after scheduling still
				// leaves the range that a later cancel-all must cover.
				int id = nextID++;
				lastUsedID = id;
				Save();
				return id;
			}
			
			public int GetLastUsedID()
			{
				// A lastUsedID of -1 in memory triggers a reload, so the first cancel after a
				// launch covers IDs handed out in the previous session. For example, if IDs 0, 1
				// and 2 were scheduled before quitting, 2 was saved and the next launch cancels 0
				// through 2.
				if ( lastUsedID == -1 ) Load();
				return lastUsedID;
			}
			
			public void ResetID()
			{
				nextID = 0;
				lastUsedID = -1;
				Save();
			}
			
			private void Save()
			{
				PlayerPrefs.SetInt( "LastUsedNID", lastUsedID );
				PlayerPrefs.Save();
			}
			
			private void Load()
			{
				lastUsedID = PlayerPrefs.GetInt( "LastUsedNID", -1 );
			}
		}
	}
	
	#endregion

}

#region Task Definitions

public abstract class ZALVATIANotificationTask
{
	protected ZALVATIANotificationTask() {}

	public virtual void OnTaskAdded( ZALVATIANotificationManager mgr ) {}

	public virtual bool CanBeScheduled()
	{
		// Every task requires a profile manager whose login has ended; subclasses call this first.
		if ( !MonoSingletonAuto<ProfileManager>.ValidInstance() ) return false;
		if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus != ProfileManager.LogInStatus.Ended) return false;
		return true;
	}
	
	public virtual void Schedule( ZALVATIANotificationManager mgr ) {}
	
	protected double HoursToSeconds( double hours ) { return hours * 60.0 * 60.0; }
}

// Schedule a notification to be ready when health is restored
public sealed class HealthRestoredNotificationTask : ZALVATIANotificationTask
{
    public HealthRestoredNotificationTask() {}
    
    public override bool CanBeScheduled()
    {
        if ( !base.CanBeScheduled() ) return false;
        if ( MetaConstsManager.metaConsts.healthFullNotifEnabled != 1 ) return false;
        // Nothing is scheduled while a level is running.
        if ( LevelController.LevelRunning ) return false;
        float cur = MonoSingletonAuto<ProfileManager>.Instance.Health();
        float max = MonoSingletonAuto<ProfileManager>.Instance.AttributeHealthRemapValue();
        return ( cur < max );
    }
    
    public override void Schedule( ZALVATIANotificationManager mgr )
    {
        float cur = MonoSingletonAuto<ProfileManager>.Instance.Health();
        float max = MonoSingletonAuto<ProfileManager>.Instance.AttributeHealthRemapValue();
        float deltaHealth = max - cur;
        // Example: max 100, current 40 and 12 per hour give 60 / 12 = 5 hours, which is 18000
        // seconds plus the configured extra seconds. CanBeScheduled guarantees current is below
        // max, so the difference is positive.
        float hoursUntilHealthRestored = deltaHealth / MonoSingletonAuto<ProfileManager>.Instance.HealthPerHour();
        double secondsFromNow = HoursToSeconds(hoursUntilHealthRestored) + MetaConstsManager.metaConsts.healthFullNotifExtraSeconds;
        // Restores closer than the configured minimum get no notification.
        if ( secondsFromNow >= MetaConstsManager.metaConsts.healthFullNotifMinSeconds )
        {
			mgr.ScheduleLocalNotification( "HealthRestored", secondsFromNow, "NOTIF_HealthFull_Body", "NOTIF_HealthFull_Action", null, 1, false );
		}
    }
}

// Schedule a notification to be ready after X hours of absence
public sealed class NotPlayedRecentlyNotificationTask : ZALVATIANotificationTask
{
    public NotPlayedRecentlyNotificationTask() {}
    
    public override bool CanBeScheduled()
    {
        if ( !base.CanBeScheduled() ) return false;
        return true;
    }
    
    public override void Schedule( ZALVATIANotificationManager mgr )
    {
        if ( MetaConstsManager.metaConsts.comeBackNotifEnabledSmall == 1 )
        {
            double hours = MetaConstsManager.metaConsts.comeBackNotifHoursSmall;
            string body = "NOTIF_ComeBackShort_Body";
            string action = "NOTIF_ComeBackShort_Action";
            
            GetNotificationDataFromExperiment( 0, ref body, ref action, ref hours );
            
            double secondsFromNow = HoursToSeconds( hours );
			// Text is passed as not localised, so an experiment string that matches a TextManager
			// key is looked up and any other string is shown as is.
			mgr.ScheduleLocalNotification( "NotPlayedRecently-Short", secondsFromNow, body, action, null, 1, false );
            
        }
        if ( MetaConstsManager.metaConsts.comeBackNotifEnabledMedium == 1 )
        {
            double hours = MetaConstsManager.metaConsts.comeBackNotifHoursMedium;
            string body = "NOTIF_ComeBackMedium_Body";
            string action = "NOTIF_ComeBackMedium_Action";
            
            GetNotificationDataFromExperiment( 3, ref body, ref action, ref hours );
            
            double secondsFromNow = HoursToSeconds( hours );
			mgr.ScheduleLocalNotification( "NotPlayedRecently-Medium", secondsFromNow, body, action, null, 1, false );
        }
        if ( MetaConstsManager.metaConsts.comeBackNotifEnabledLarge == 1 )
        {
            double hours = MetaConstsManager.metaConsts.comeBackNotifHoursLarge;
            string body = "NOTIF_ComeBackLong_Body";
            string action = "NOTIF_ComeBackLong_Action";
            
            GetNotificationDataFromExperiment( 6, ref body, ref action, ref hours );
            
            double secondsFromNow = HoursToSeconds( hours );
			mgr.ScheduleLocalNotification( "NotPlayedRecently-Long", secondsFromNow, body, action, null, 1, false );
        }
    }
    
    /// <summary>
    /// The experiment value is '|'-separated triples of body, action and hours; expIndex 0, 3 and 6
    /// select the short, medium and long triple. For example, with "B0|A0|24|B1|A1|72|B2|A2|168",
    /// index 3 gives B1, A1 and 72 hours.
    /// </summary>
    private bool GetNotificationDataFromExperiment(int expIndex, ref string body, ref string action, ref double hoursFromNow)
    {
  		MetaExperiment exp = MetaExperimentManager.GetExperimentValue( "ComeBackNotifications" );
  		if ( exp != null && !string.IsNullOrEmpty( exp.Value ) )
  		{
  			// Experiment only specificies texts and time. We're hard-coding a different ID so older notification will be overwritten
  			// giving the player only the latest (correct) notification.
  			string [] versionParts = exp.Value.Split( new char [] { '|' } );
            if ( versionParts.Length >= (expIndex + 3) )
            {
                // Body and action are replaced even when the hours field fails to parse or is not
                // positive; in that case only the configured hours remain.
                body = versionParts[expIndex];
                action = versionParts[expIndex + 1];
                double time = 0.0;
                double.TryParse( versionParts[expIndex + 2], out time );
                if ( time > 0.0 )
                {
                    hoursFromNow = time;
                    return true;
                }
            }
  		}
  		return false;
    }
}

// Schedule a notification to be sent when a plot in need of tagging is done
public sealed class PlotFinishedNotificationTask : ZALVATIANotificationTask
{
	public PlotFinishedNotificationTask() {}

	public override bool CanBeScheduled()
	{
		if ( !base.CanBeScheduled() ) return false;
		if ( MonoSingletonAuto<ProfileManager>.Instance.Plots == null ) return false;
		if ( !MonoSingletonAuto<CardDefinitionManager>.ValidInstance() ) return false;
        if ( MetaConstsManager.metaConsts.plotReadyNotifEnabled != 1 ) return false;
		return true;
	}
	
	public override void Schedule( ZALVATIANotificationManager mgr )
	{
        foreach ( var plot in MonoSingletonAuto<ProfileManager>.Instance.Plots ) 
        {
            if( plot.Bust )
            {
                continue;
            }
			
			// Bust plots and plots whose upgrade time has passed are skipped. The body is built
			// here, so it is passed as already localised.
			if( plot.TimeTillUpgrade.IsInTheFuture() )
			{
                MapPlotBuildings.Info info = MapPlotBuildings.GetFromExternalID(plot.ExternalID);
                if (info != null)
                {
					double secondsFromNow = plot.TimeTillUpgrade.SpanToServer().TotalSeconds;
                    string cardName = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(info.neededCard);
					string body = TextManager.Msg("NOTIF_FinishBuild_Body").Replace("<NAME>", cardName).Replace("<LEVEL>", info.level.ToString());
					string action = TextManager.Msg("NOTIF_FinishBuild_Action");
					// The user ID is built from the card title, so two plots with the same card
					// share the same ID string.
					mgr.ScheduleLocalNotification( "PlotBuilt-" + cardName, secondsFromNow, body, action, null, 1, true );
                }
			}
        }
	}
}

// Schedule a notification for when customer service is done
public sealed class JobReadyNotificationTask : ZALVATIANotificationTask
{
	
	public JobReadyNotificationTask() {}
    
    private static List<string> firedJobAlarms = new List<string>(16);
    
    public static void SetAlarm( string id, string jobName, System.DateTime time )
    {
        // Alarm times already reached are ignored and not stored.
        double secondsFromNow = time.Subtract(System.DateTime.Now).TotalSeconds;
        if ( secondsFromNow <= 0.0 ) return;
        
        
        // Save in player prefs as list of alarm ids, plus individual data blocks per id
		List<string> jobAlarmIds = ExtractAlarmIds();
        // The ID list and each alarm's details are stored under separate keys, both suffixed with
        // the profile UID, so alarms are per profile. Setting an existing ID overwrites its
        // details without duplicating the list entry.
        if ( !jobAlarmIds.Contains( id ) )
        {
			jobAlarmIds.Add( id );
			string allJobsJson = LitJson.JsonMapper.ToJson( jobAlarmIds );
			PlayerPrefs.SetString( GetJobAlarmListKey(), allJobsJson );
        }
        
		Dictionary<string, string> alarmData = new Dictionary<string, string>();
		alarmData.Add( "ID", id );
		alarmData.Add( "NAME", jobName );
		// The time is stored as ticks of the given DateTime and later compared with DateTime.Now,
		// so it must be local time.
		alarmData.Add( "TIME", time.Ticks.ToString() );
		string alarmDataJson = LitJson.JsonMapper.ToJson( alarmData );
        string alarmKey = GetJobAlarmKey( id );
        PlayerPrefs.SetString( alarmKey, alarmDataJson );
        
        PlayerPrefs.Save();
    }
    
    public static void UnSetAlarm( string id )
    {
		RemoveAlarm(id);
		PlayerPrefs.Save();
	}
	
	public static bool IsAlarmSet( string id )
	{
		string json = PlayerPrefs.GetString( GetJobAlarmListKey(), string.Empty );
		// An empty stored list short-circuits before parsing.
		bool isSet = json.Length > 0 && ExtractAlarmIds().Contains( id );
		return isSet;
	}
	
	public static List<string> GetFiredJobAlarms( bool consumeAlarms = true)
	{
		// The returned list is one static instance that each call clears and refills; callers that
		// keep the result past the next call must copy it.
		firedJobAlarms.Clear();
		
		List<string> ids = ExtractAlarmIds();
		Dictionary<string, string> alarmData = null;
		string id = null;
		
		for ( int i = 0, l = ids.Count; i < l; i++ )
		{
 			id = ids[i];
 			alarmData = ExtractAlarmDetails( id );
 			
 			// IDs without stored details are skipped here but stay in the list.
 			if ( alarmData != null )
 			{
 				long alarmTicks = long.Parse( alarmData["TIME"] );
 				System.DateTime alarmTime = new System.DateTime(alarmTicks);
 				double secondsFromNow = alarmTime.Subtract(System.DateTime.Now).TotalSeconds;

 				// If the alarm time arrived, the alarm "fired"
 				if ( secondsFromNow <= 0.0 )
 				{
					firedJobAlarms.Add( id );
 				}
 			}
		}
		
		if ( consumeAlarms )
		{
			for ( int i = 0, l = firedJobAlarms.Count; i < l; i++ )
			{
				UnSetAlarm( firedJobAlarms[i] );
			}
		}
		
		return firedJobAlarms;
	}
	
	#region Data Persistence
	private static List<string> ExtractAlarmIds()
	{
 		string allJobsJson = PlayerPrefs.GetString( GetJobAlarmListKey(), string.Empty );
 		List<string> jobAlarmIds = LitJson.JsonMapper.ToObject<List<string>>( allJobsJson );
 		if ( jobAlarmIds == null ) jobAlarmIds = new List<string>();
 		return jobAlarmIds;
	}
	
	private static void RemoveAlarm( string id )
	{
		List<string> ids = ExtractAlarmIds();
		ids.Remove( id );
		string json = LitJson.JsonMapper.ToJson( ids );
		PlayerPrefs.SetString( GetJobAlarmListKey(), json );

		string key = GetJobAlarmKey( id );
		PlayerPrefs.DeleteKey( key );
	}
	
	private static Dictionary<string, string> ExtractAlarmDetails( string id )
	{
		string key = GetJobAlarmKey( id );
 		string detailsJson = PlayerPrefs.GetString( key, string.Empty );
    	Dictionary<string, string> alarmData = LitJson.JsonMapper.ToObject<Dictionary<string, string>>( detailsJson );
    	return alarmData;
	}
	
	private static string GetJobAlarmListKey()
	{
		return "JobAlarmList" + MonoSingletonAuto<ProfileManager>.Instance.GetUID().ToString();
	}
	
	private static string GetJobAlarmKey( string id )
	{
		return "JobAlarm_" + id + MonoSingletonAuto<ProfileManager>.Instance.GetUID().ToString();
	}
	
	#endregion
	
	public override void OnTaskAdded( ZALVATIANotificationManager mgr )
	{
		// Add an MB to the notification manager to poll for firing alarms
		if ( mgr != null ) Helper.GetOrAddComponent<JobAlarmMonitor>(mgr);
	}
	
	#region Scheduling

	public override bool CanBeScheduled()
	{
		if ( !base.CanBeScheduled() ) return false;
        if ( MetaConstsManager.metaConsts.jobReadyNotifEnabled != 1 ) return false;
		if ( !MonoSingletonAuto<MissionManager>.ValidInstance() ) return false;
		return true;
	}
	
	public override void Schedule( ZALVATIANotificationManager mgr )
	{
		List<string> jobIdsToSkip = new List<string>( 16 );
        
        // The ID list is freshly deserialized, so UnSetAlarm rewriting the stored list during this
        // loop does not change the list being enumerated.
        List<string> jobIds = ExtractAlarmIds();
        Dictionary<string, string> jobData = null;
        foreach ( var id in jobIds )
        {
        	bool keepAlarm = false;
        	jobData = ExtractAlarmDetails( id );
        	
        	if ( jobData != null )
        	{
        		string jobId = jobData["ID"];
        		string name = jobData["NAME"];
        		long jobEndTimeTicks = long.Parse( jobData["TIME"] );
        		
				// An alarm is dropped when its details are missing or its mission is no longer
				// found. It is kept when it ends in the future, or when it ended less than 14 days
				// ago. For example, an alarm that ended 3 days ago gives -3, which is above -14,
				// so it is kept.
				MissionData job = MonoSingletonAuto<MissionManager>.Instance.Mission( jobId );
				if ( job != null )
				{
					System.DateTime endDate = new System.DateTime( jobEndTimeTicks );
					double secondsFromNow = endDate.Subtract(System.DateTime.Now).TotalSeconds;
					if ( secondsFromNow > 0.0 )
					{
						ScheduleJobNotification( mgr, jobId, name, secondsFromNow );
						keepAlarm = true;
						if ( job.GetDisplayType() == MissionData.DisplayType.Cartel )
						{
							// This records the alarm ID, but ScheduleUpcomingCartelJobs compares
							// against mission UIDs. A cartel job is skipped there only when its
							// alarm was set with the mission UID as its ID.
							jobIdsToSkip.Add( id );
						}
					}
					else if ( System.TimeSpan.FromSeconds(secondsFromNow).TotalDays > -14.0 )
					{
						// The servers currently prune any missions that are older than two weeks even if they are still "ready" as far as job manager is concerned
						keepAlarm = true;
					}
					else
					{
						keepAlarm = false;
					}
				}
			}
			
			if ( !keepAlarm ) UnSetAlarm( id );
		}
		
		ScheduleUpcomingCartelJobs( mgr, jobIdsToSkip );
	}
	
	private void ScheduleUpcomingCartelJobs( ZALVATIANotificationManager mgr, List<string> cartelJobsAlreadyScheduled )
	{
		if ( MetaConstsManager.metaConsts.cartelJobNotifEnabled != 1 ) return;
		if ( !MonoSingletonAuto<MissionManager>.ValidInstance() ) return;
		// Cartel job notifications need the flag, a mission manager and a valid cartel UID on the
		// profile.
		if ( !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() ) return;
		
		// Cartel start times are all known and set before the cartel player ever logs in. This can be seen as asting
		// at cartel formation time! So, we need to iterate through jobs, post-load of profile, and find any cartel job not already
		// scheduled as an alarm (see above).
        for (int numMissions = MonoSingletonAuto<MissionManager>.Instance.NumMissions, i = 0; i < numMissions; i++)
        {
        	MissionData m = MonoSingletonAuto<MissionManager>.Instance.Mission(i);
        	if ( m != null )
        	{
        		if ( m.GetDisplayType() == MissionData.DisplayType.Cartel )
        		{
        			if ( !cartelJobsAlreadyScheduled.Contains( m.UID() ) )
        			{
        				// Start times are compared in local time; jobs that have already started
        				// are not scheduled.
        				double secondsFromNow = m.StartTime().LocalTime().Subtract( System.DateTime.Now ).TotalSeconds;
        				if ( secondsFromNow > 0.0 )
        				{
							ScheduleJobNotification( mgr, m.UID(), m.Name(), secondsFromNow );
						}
        			}
        		}
        	}
        }
	}
	
	private void ScheduleJobNotification( ZALVATIANotificationManager mgr, string jobId, string jobName, double secondsFromNow )
	{
		string body = TextManager.Msg("NOTIF_JobReady_Body").Replace("<NAME>", jobName);
		string action = TextManager.Msg("NOTIF_JobReady_Action");
		mgr.ScheduleLocalNotification( "JobReady-"+jobId, secondsFromNow, body, action, null, 1, true );
	}
	#endregion
}

// Schedule a notification for daily play
public sealed class DailyPlayReadyNotificationTask : ZALVATIANotificationTask
{
	public DailyPlayReadyNotificationTask() {}
	
	public static bool IsAlarmSet()
	{
		System.DateTime localTime = GetDateTimeOfAlarm();
		double secondsFromNow = localTime.Subtract(System.DateTime.Now).TotalSeconds;
		if ( secondsFromNow <= 0.0 ) return false;
		return true;
	}

	public static void SetAlarm( System.DateTime localTime )
	{
		// Persist the alarm time on-device as its number of ticks
		string key = GetAlarmKey();
		string val = localTime.Ticks.ToString();
		PlayerPrefs.SetString( key, val );
		PlayerPrefs.Save();
	}
	
	public static void UnSetAlarm()
	{
		PlayerPrefs.DeleteKey( GetAlarmKey() );
		PlayerPrefs.Save();
	}
	
	private static System.DateTime GetDateTimeOfAlarm()
	{
		string key = GetAlarmKey();
		// A missing key or unparsable value gives 0 ticks, a DateTime far in the past, which
		// counts as no alarm set and never as recently fired.
		string val = PlayerPrefs.GetString(key, "0");
		long ticks = 0;
		long.TryParse(val, out ticks);
		System.DateTime localTime = new System.DateTime(ticks);
		return localTime;
	}
	
	private static string GetAlarmKey()
	{
		return  "DailyPlayAlarm_" + MonoSingletonAuto<ProfileManager>.Instance.GetUID().ToString();
	}

	public static bool HasRecentlyFiredAlarm( bool consumeAlarm = true )
	{
		// Check if daily play has been scheduled as notification
		System.DateTime localTime = GetDateTimeOfAlarm();
		double daysFromNow = localTime.Subtract(System.DateTime.Now).TotalDays;
		
		// The alarm fired within the last day
		bool firedAlarm = ( daysFromNow > -1.0 && daysFromNow <= 0.0 );
		
		// That alarm has been "used"
		if ( firedAlarm && consumeAlarm ) UnSetAlarm();
		
		return firedAlarm;
	}

	public override void OnTaskAdded( ZALVATIANotificationManager mgr )
	{
		// Add an MB to the notification manager to poll for firing alarms
		if ( mgr != null ) Helper.GetOrAddComponent<DailyPlayAlarmMonitor>(mgr);
	}

	public override bool CanBeScheduled()
	{
		if ( !base.CanBeScheduled() ) return false;
		// Always attempt to schedule, since we may be picking up where we left on a previous app session
		return IsAlarmSet();
	}
	
	public override void Schedule( ZALVATIANotificationManager mgr )
	{
		System.DateTime localTime = GetDateTimeOfAlarm();
		double secondsFromNow = localTime.Subtract(System.DateTime.Now).TotalSeconds;
		
		// If we're still supposed to be alarming...
        if ( secondsFromNow > 0.0 )
        {
			ScheduleAlarmNotification( mgr, secondsFromNow );
		}
	}
	
	#region Private Implementations
	private void ScheduleAlarmNotification( ZALVATIANotificationManager mgr, double secondsFromNow )
	{
		string body = TextManager.Msg("NOTIF_DailyPlay_Body");
		string action = TextManager.Msg("NOTIF_DailyPlay_Action");
		mgr.ScheduleLocalNotification( "DailyPlayReady", secondsFromNow, body, action, null, 1, true );
	}
	#endregion
}

#endregion

#region Poll for Job Alarms
public sealed class JobAlarmMonitor : MonoSingleton<JobAlarmMonitor>
{

	public delegate void FiredAlarmDelegate( List<string> jobIds );
	private event FiredAlarmDelegate alarmListeners;
	private List<string> firedJobAlarms;

	private void Start()
	{
		// The method is invoked by its name as a string, so renaming PollForFiredJobAlarms stops
		// polling without a compile error. First poll after 15 seconds, then every 2 seconds.
		InvokeRepeating( "PollForFiredJobAlarms", 15f, 2f );
	}
	
	public override void OnDestroy()
	{
		// Clears listeners so the destroyed instance holds no references to them.
		alarmListeners = null;
		base.OnDestroy();
	}
	
	public static void AddAlarmListener( FiredAlarmDelegate del )
	{
		if ( del != null && MonoSingleton<JobAlarmMonitor>.ValidInstance( true ) ) MonoSingleton<JobAlarmMonitor>.Instance.alarmListeners += del;
	}
	
	public static void RemoveAlarmListener( FiredAlarmDelegate del )
	{
		if ( del != null && MonoSingleton<JobAlarmMonitor>.ValidInstance( true ) ) MonoSingleton<JobAlarmMonitor>.Instance.alarmListeners -= del;
	}
	
	public static List<string> GetFiredJobAlarms()
	{
		return JobReadyNotificationTask.GetFiredJobAlarms();
	}

	private void PollForFiredJobAlarms()
	{
		// Nothing to do if no one is listening
		if ( alarmListeners == null ) return;

		// Skip while the profile isn't ready
		if ( !MonoSingletonAuto<ProfileManager>.ValidInstance() ) return;
		// Polling is skipped until the profile reports it is safe to request, which also delays
		// consuming alarms.
		if ( !MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest() ) return;
		
		// Periodically check for fired alarms
		firedJobAlarms = GetFiredJobAlarms();
		if ( firedJobAlarms.Count > 0 )
		{
			alarmListeners( firedJobAlarms );
		}
	}
}
#endregion
