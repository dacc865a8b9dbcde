using UnityEngine;

namespace ZALVATIA
{
	[RequireComponent(typeof(TimelineThread))]
	public sealed class TimelineRange : MonoBehaviour 
	{

		#region RangeData

		//The range identifier, automatically generated on start/end range
		public string identifier;		
		
		public enum RangeFlags
		{
			/// <summary>
			/// No member is zero, so a value of 0 means no flags are set.
			/// </summary>
			RandomStartTime = 1 //randomize starttime
		}
		public RangeFlags rangeFlags;
	
	
		public TimelineRange endPlayRange;		//only play for the duration of the range, then go onto the next range in the batch
	
		public enum EndAction
		{
			Continue,
			Pause,
			Loop,
			Default = Continue,
		}
		//Specify what action to take when we hit the end of our range
		public EndAction endAction = EndAction.Loop;
	
		//Creates a unique identifier for the range.
		//We use this identifier to query ranges when we want to start/end them
		//we automatically do this in the editor
		public void AssignUniqueIdentifier()
		{
			// Built from the thread ID, e.g. ID 7 gives "[rg:7]".
			identifier ="[rg:"+
				GetComponent<TimelineThread>().ThreadID.ToString() + "]";

			TimelineThread thread = GetComponent<TimelineThread>();
			// Keeps the controller's range entry in step with the new identifier; nothing else is
			// updated when there is no controller or entry.
			if( thread && thread.controllerObject )
			{
				TimelineRangeEntry rangeEntry = thread.controllerObject.GetTimelineRangeEntry( this );

				if( rangeEntry != null )
				{
					rangeEntry.identifier = identifier;
				}
			}
		}
		#endregion

	} //end of TimelineRange Class
} //end of namespace ZALVATIA
