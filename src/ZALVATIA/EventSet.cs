using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVATIA {
	public sealed class EventSet {
		public delegate void EventDelegate( MonoBehaviour obj, EventArgs args );

		/// <summary>
		/// One combined delegate per event ID; an ID with no listeners has no entry.
		/// </summary>
		private readonly Dictionary<string, Delegate> eventSet = new Dictionary<string, Delegate>();

		public void AddListener( string eventID, Delegate eventHandler )
		{
			Delegate eventDelegate;
			// A missing ID leaves eventDelegate null, and Combine with null returns the handler
			// alone.
			eventSet.TryGetValue( eventID, out eventDelegate );
			// Add callback to delegate
			eventSet[eventID] = Delegate.Combine( eventDelegate, eventHandler );
		}

		public void RemoveListener( string eventID, Delegate eventHandler )
		{
			// Delegate.Remove drops the last matching occurrence. An unknown ID leaves
			// eventDelegate null, so the key removal below does nothing.
			Delegate eventDelegate;
			// Remove callback from delegate
			if( eventSet.TryGetValue( eventID, out eventDelegate ) )
				eventDelegate = Delegate.Remove( eventDelegate, eventHandler );

			// Set dictionary value to new delegate (or delete if delegate is null)
			if( eventDelegate != null )
				eventSet[eventID] = eventDelegate;
			else eventSet.Remove(eventID);
		}

		public void BroadcastEvent( string eventID, object eventSource, EventArgs eventArgs )
		{
			// Retrieve the event delegate from storage
			Delegate eventDelegate;
			// A handler exception arrives wrapped in TargetInvocationException and skips the
			// remaining handlers.
			eventSet.TryGetValue( eventID, out eventDelegate );

			// Only invoke the event if the delegate is valid
			if (eventDelegate != null) eventDelegate.DynamicInvoke(eventSource, eventArgs);
		}
	}
}
