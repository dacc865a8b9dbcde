// ZALVATIANotifications provides general structures to wrap Local and Remote
// push notifications.
using System;
using System.Collections.Generic;


public sealed class ZALVATIANotification
{
	/// <summary>
	/// Push type.
	/// Used for polymorphism style dispatch.
	/// </summary>
	public enum Type
	{
		Local = 0,
		Remote,
	}

	/// <summary>
	/// Default ctor.
	/// </summary>
	public ZALVATIANotification()
  	{	
		// Doesn't call Init, so userInfo stays null and CanBeDispatched is false.
		ID = "Unknown";
		PushType = ZALVATIANotification.Type.Local;
		ReceivedAtLaunch = false;
		userInfo = null;
  	}
  
	/// <summary>
	/// Init by values ctor.
	/// </summary>
	public ZALVATIANotification( ZALVATIANotification.Type pushType,
		bool receivedAtLaunch,
		Dictionary<string,string> userInfo )
	{
		Init( pushType, receivedAtLaunch, userInfo );
	}

	/// <summary>
	/// Programatical notification ID. Must be uniquely identified.
	/// This is the "ID" key value in userInfo.
	/// </summary>
	public string ID
	{
		get { return id; }
		private set { id = value; }
	}

	/// <summary>
	/// Type of the notification.
	/// Gets the type of the push.
	/// </summary>
	/// <value>
	/// The type of the push.
	/// </value>
	public ZALVATIANotification.Type PushType { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this instance is from app launch.
	/// Since the old day of showing an alert box to the user, the app could be
	/// closed and then reopened after the push was received. When this message
	/// is true it means that this is that closed then reopen situation, not that
	/// push was received and raw.
	/// </summary>
	public bool ReceivedAtLaunch { get; private set; }

    private Dictionary<string, string> userInfo;
    private string id;
	/// <summary>
	/// Init the specified values.
	/// </summary>
	public void Init( ZALVATIANotification.Type pushType,
	                  bool receivedAtLaunch,
	                  Dictionary<string,string> userInfo )
	{
		PushType         = pushType;
		// Holds the caller's dictionary itself, so later changes to it show through the indexer,
		// CanBeDispatched and ToString. ID does not follow them, because it is read once below.
		this.userInfo    = userInfo;
		ReceivedAtLaunch = receivedAtLaunch;
		
		// need to do this after setting userInfo hence the separate ctor
		id = "Unknown";
		if ( userInfo != null )
			userInfo.TryGetValue("ID", out id);
	}

	/// <summary>
	/// Determines if this notification may be dispatched.
	/// A notification is not dispatched when it has no userInfo or when its
	/// "NO_DISPATCH" key is set to "1".
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance can be dispatched; otherwise, <c>false</c>.
	/// </returns>
	public bool CanBeDispatched()
	{
		if ( userInfo == null )
			return false;

		if ( userInfo != null )
		{	
			string trust = string.Empty;
			// A missing key leaves trust null, so only the exact string "1" blocks dispatch.
			userInfo.TryGetValue( "NO_DISPATCH", out trust );
			
			// tests e.g 1=yes, 0=no in position 0
			if ( trust == "1" )
				return false;
		}
		
		return true;
	}

	/// <summary>
	/// Return the read-only indexer value of the userInfo Dictionary that 
	/// was used to init this instance.
	/// </summary>
	public string this[string key]
	{
		get
		{
			// Returns null for a missing key or no userInfo instead of throwing.
			if ( userInfo == null )
				return null;

			string v = null;
			userInfo.TryGetValue( key, out v );
			return v;
		}
	}

	/// <summary>
	/// Return a string representation of this instance.
	/// </summary>
	public override string ToString()
	{	
		string info = string.Empty;
		if ( userInfo != null )
		{	
			foreach (KeyValuePair<string, string> kvp in userInfo)
				info += string.Format("<{0}={1}> ", kvp.Key, kvp.Value);
		}
		else
			info = "<none>";

		return string.Format( "[ZALVATIANotification] ID={0}; Type={1}; Launched={2}; userInfo={3}",
			ID, PushType.ToString(), ReceivedAtLaunch, info );
	}
}
