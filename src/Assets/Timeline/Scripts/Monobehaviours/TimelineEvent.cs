/*
 * Records which event types a callback wants as a bit mask whose bits mirror the EventTypes
 * indices, and registers itself on the required TimelineThread when enabled. It can name a
 * companion component by type name, resolved by reflection and cached. Subclasses override
 * EventCallback.
 */
using UnityEngine;
using System;

namespace ZALVATIA
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(TimelineThread))]
	public class TimelineEvent : MonoBehaviour 
	{
		/// <summary>
		/// Specify to what event types you want your callback to execute
		/// </summary>
		[Flags]
		public enum EventTypesMask
		{
			None = 0,
			/// <summary>
			/// Each bit is 1 shifted by the matching EventTypes value, so OnEnable is 1, OnDisable
			/// 2, OnStartTime 4 and OnEndTime 8.
			/// </summary>
			OnEnable = 1 << (int)EventTypes.OnEnable,
			OnDisable = 1 << (int)EventTypes.OnDisable,
			OnStartTime = 1 << (int)EventTypes.OnStartTime,
			OnEndTime = 1 << (int)EventTypes.OnEndTime ,
		}
	
		/// <summary>
		/// Event types that are called during a callback (TimelineEvent.EventCallback)
		/// </summary>
		[Flags]
		public enum EventTypes
		{
			/// <summary>
			/// Values run 0 to 3 in declaration order; the mask bits depend on that order, so
			/// inserting a member shifts them.
			/// </summary>
			OnEnable,
			OnDisable,
			OnStartTime,
			OnEndTime,                        
	
			/// <summary>
			/// Equals the number of real types, 4, because it follows the last one.
			/// </summary>
			totalTypes,                        
		}
	
		[SerializeField]
		EventTypesMask eventType;
		public EventTypesMask EventType
		{
			get {
				return eventType;
			}
			set {
				eventType = value;
			}
		}
	
		public bool HasEvent( UnityEngine.EventType type )
		{
			// Uses the value as a bit index into the stored mask, so a value of 2 tests bit 4.
			return !((eventType & (EventTypesMask)(1<<(int)type)) == 0);
		}
		
		public bool HasEvent( EventTypesMask typeMask )
		{
			// True when any bit of typeMask is set, so a combined mask matches if at least one
			// type is enabled, and None never matches.
			return !((eventType & typeMask ) == 0);
		}

		#region MonoBehaviour Lifetime Events

		void OnEnable()
		{
			TimelineThread thread = GetComponent<TimelineThread>();
			if( thread )
			{
				// Another TimelineEvent enabled on the same object would replace this one.
				thread.eventObject = this;
			}
		}

		void OnDestroy()
		{
			eventDataComponent = null;
		}

		#endregion

		[SerializeField]
		string eventDataComponentType;

		Component eventDataComponent;
		public Component EventDataComponent
		{
			get {
				// If the name doesn't resolve or no such component exists, this stays null and the
				// lookup repeats on the next read.
				if( eventDataComponent == null && !string.IsNullOrEmpty( eventDataComponentType ) )
				{
					Type t = Type.GetType( eventDataComponentType );
					if( t != null )
					{
						eventDataComponent = GetComponent( t );
					}
				}
				return eventDataComponent;
			}
		}
		public string EventDataComponentType
		{
			get {
				return eventDataComponentType;
			}
			set {
				eventDataComponentType = value;
				// Cleared first so a name that fails to resolve never leaves the previous
				// component cached.
				eventDataComponent = null;
				if( value != null )
				{
					Type t = Type.GetType( value );
					if( t != null )
					{
						eventDataComponent = GetComponent( t );
					}
				}
			}
		}

		// Override this method to implement your callback logic
		public virtual TimelineEventCallbackData.ReturnType EventCallback( TimelineEventCallbackData cbData )
		{
			return TimelineEventCallbackData.ReturnType.Continue;
		}

	
	} //end of TimelineEvent Class
} //end of namespace ZALVATIA
