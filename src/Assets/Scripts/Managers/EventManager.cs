using System;
using UnityEngine;

/// <summary>
/// Example of how to use the class:
/// private void StartListening() {
/// 	EventManager.AddListener(EventID.Damaged, OnPlayerDamaged);
/// }
/// 
/// private void OnPlayerDamaged(MonoBehaviour sender, System.EventArgs args) {
/// 	if(sender == null) return;
/// 
/// 	// safe to now cast sender as the MonoBehaviour on which we had attached an event emitter
/// 	var player = sender.gameobject.GetComponent<Player>();
/// 	
/// 	// We can also get the event arguments as well
/// 	var eventArgs = args as Args_OnDamage;
/// 	if(eventArgs != null) {
/// 		int damageAmount = eventArgs.damage;
/// 	}
/// 
/// 	player.Health -= damage
/// 	if(player.Health < 0) 
/// 		Destroy(player.gameObject);
/// }
/// </summary>
public sealed class EventManager : MonoSingletonAuto<EventManager>
{
	private ZALVATIA.EventSet eventSet = new ZALVATIA.EventSet();

	public static void AddListener( string eventID, ZALVATIA.EventSet.EventDelegate eventHandler )
	{
		Instance.eventSet.AddListener( eventID, eventHandler );
	}

	public static void RemoveListener( string eventID, Delegate eventHandler )
	{
		if( ValidInstance() )
		{
			Instance.eventSet.RemoveListener( eventID, eventHandler );
		}
	}

	public static void BroadcastEvent( string eventID, object eventSource = null, EventArgs eventArgs = null )
	{
		Instance.eventSet.BroadcastEvent(eventID, eventSource, eventArgs);
	}
}
