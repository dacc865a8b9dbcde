// Stand-in for the Fabric audio middleware's Fabric.EventManager: plays no sound, but keeps which events are playing (per game object) so IsEventActive answers from what was posted and stopped.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public class EventManager : MonoBehaviour
	{
		private static EventManager instance;

		private readonly List<KeyValuePair<string, GameObject>> activeEvents = new List<KeyValuePair<string, GameObject>>();

		public static EventManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FabricManager.Instance.GetComponent<EventManager>();
				}
				return instance;
			}
		}

		public static bool IsInitialised()
		{
			return instance != null;
		}

		private void Awake()
		{
			instance = this;
		}

		public void PostEvent(string eventName)
		{
			PostEvent(eventName, EventAction.PlaySound, null, null);
		}

		public void PostEvent(string eventName, GameObject parentGameObject)
		{
			PostEvent(eventName, EventAction.PlaySound, null, parentGameObject);
		}

		public void PostEvent(string eventName, EventAction eventAction)
		{
			PostEvent(eventName, eventAction, null, null);
		}

		public void PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			PostEvent(eventName, eventAction, null, parentGameObject);
		}

		public void PostEvent(string eventName, EventAction eventAction, object parameter)
		{
			PostEvent(eventName, eventAction, parameter, null);
		}

		// Without the audio component tree, group actions (StopAll, StopAllSoundsAndEvents) act on the named event itself;
		// pause and volume have no sound to change, and a paused event stays active.
		public void PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			ForgetDestroyedParents();
			switch (eventAction)
			{
			case EventAction.PlaySound:
			case EventAction.StartSoundInactive:
				if (!IsEventActive(eventName, parentGameObject))
				{
					activeEvents.Add(new KeyValuePair<string, GameObject>(eventName, parentGameObject));
				}
				break;
			case EventAction.StopSound:
			case EventAction.StopSoundAndDestroy:
			case EventAction.StopSoundEvent:
				activeEvents.RemoveAll(e => e.Key == eventName && (parentGameObject == null || e.Value == parentGameObject));
				break;
			case EventAction.StopAll:
			case EventAction.StopAllSoundsAndEvents:
				activeEvents.RemoveAll(e => e.Key == eventName);
				break;
			}
		}

		// A null parentGameObject asks about the event on any game object.
		public bool IsEventActive(string eventName, GameObject parentGameObject)
		{
			ForgetDestroyedParents();
			return activeEvents.Exists(e => e.Key == eventName && (parentGameObject == null || e.Value == parentGameObject));
		}

		// A sound ends with the game object it plays on.
		private void ForgetDestroyedParents()
		{
			activeEvents.RemoveAll(e => (object)e.Value != null && e.Value == null);
		}

		internal void StopAllEvents()
		{
			activeEvents.Clear();
		}
	}
}
