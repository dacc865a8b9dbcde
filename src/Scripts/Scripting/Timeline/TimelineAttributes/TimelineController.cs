using UnityEngine;
using System;

using System.Collections.Generic;


namespace ZALVATIA
{
	public sealed class TimelineController : MonoBehaviour, IPoolRecycleable
	{
		[SerializeField]
		int TimelineVersion;
		const int serializedVersionConst = 1;
		
		/// <summary>
		/// Bounds of the whole timeline. Awake copies them into the TimeModifier clamp range,
		/// ValidateThreadID uses them as the window of a new thread, and Update bounds the decoded
		/// time by them.
		/// </summary>
		[SerializeField]
		public float startTime = 0.00f;
	
		[SerializeField]
		public float endTime = 30.00f;
		/// <summary>
		/// Update treats any time above endTime minus this tolerance as the end, and the time fed
		/// to the decoders stays at most that value, so end commands at exactly endTime (passed
		/// only when time &gt;= endTime) are not crossed by plain clamping; endTime 30 gives
		/// 29.9999.
		/// </summary>
		const float endtimeClampTolerance = 0.0001f;
		/// <summary>
		/// Identifier of the range to play on enable. DefaultRange resolves it lazily against
		/// rangeEntryList, so it stays unresolved until BuildCmdList or AddRange has filled that
		/// list.
		/// </summary>
		[SerializeField]
		public string defaultRangeIdentifer = null;
		
		/// <summary>
		/// Read by ProcessOnEndAction once the time reaches the end: Destroy removes the object,
		/// through the pools when it has a PoolObject, Disable deactivates it, and None lets the
		/// time be bounded and play on.
		/// </summary>
		[SerializeField]
		public OnEndActionType onEndAction = OnEndActionType.None;
		
		/// <summary>
		/// Serialized thread windows. Lookups by threadID return the first match, and
		/// GetNextFreeThreadID hands out IDs above every existing one.
		/// </summary>
		public TimelineThreadAnimation[] threadAnimations;
		
#region PoolObject
		void IPoolRecycleable.PoolObject_Warmup()
		{
		}
		
		/// <summary>
		/// On reuse from a pool, Awake runs again to re-sync the clamp bounds and hide the threads,
		/// the cached default range is dropped so it is looked up again from defaultRangeIdentifer,
		/// and the modifier reference is reset.
		/// </summary>
		void IPoolRecycleable.PoolObject_Start()
		{
			Awake();
			defaultRange = null;
			timeModifierRef.Reset();
		}
		
		/// <summary>
		/// Runs the same teardown as a real destroy, so a pooled instance keeps no commands, ranges
		/// or callbacks; the null cmdList makes the next OnEnable rebuild everything.
		/// </summary>
		void IPoolRecycleable.PoolObject_OnDestroy()
		{
			OnDestroy();
		}
#endregion

		//create a new ID for the next timeline thread
		[HideInInspector]
		[SerializeField]
		int nextFreeThreadID = 1;

		/// <summary>
		/// Passed to each thread's Animate call in ProcessThreads; not serialized and false by
		/// default.
		/// </summary>
		[NonSerialized]
		public bool isSeeking = false;


		/// <summary>
		/// Time seen at the end of the previous Update. -1 marks that nothing was decoded yet, so
		/// on the first forward walk a start event at time 0 still counts as crossed (prevTime -1
		/// &lt; 0).
		/// </summary>
		float prevTime = -1.00f;
		/// <summary>
		/// Increment count the TimeModifier reported at the end of the previous Update; Update
		/// compares it with the current count to find how many wraps to replay.
		/// </summary>
		int prevIncrements = 0;
		/// <summary>
		/// Cursor into cmdList shared by the three decoders. A forward walk leaves it on the first
		/// command not yet reached, a backward walk moves it down and can leave it at -1, and
		/// DecodeCmdListSetTime restarts it at 0.
		/// </summary>
		int cmdOffset = 0;

		/// <summary>
		/// Start and end commands of all non-range threads sorted by time, two per thread; built
		/// once by BuildCmdList and kept until OnDestroy.
		/// </summary>
		TimelineCmd[] cmdList;
		/// <summary>
		/// One entry per thread carrying a TimelineJump, indexed by that jump's jumpIndex; null
		/// when no thread has one.
		/// </summary>
		TimelineJumpEntry[] jumpEntryList;
		/// <summary>
		/// Threads currently inside their window, packed into the first activeThreadCount slots.
		/// Each decoder checks for a duplicate before appending, so each thread takes at most one
		/// slot. OnDisable sets it to null, and ProcessThreads, DecodeCmdListSetTime and the event
		/// helper then return true, which lets a pass stop after a callback disabled the object.
		/// </summary>
		TimelineThreadAnimation[] activeTimelineThreads;
		int activeThreadCount = 0;
		
		/// <summary>
		/// Named ranges gathered from threads that carry a TimelineRange, plus those added by
		/// AddRange; BuildCmdList clears and refills it whenever it rebuilds the commands.
		/// </summary>
		List<TimelineRangeEntry> rangeEntryList = new List<TimelineRangeEntry>();
		/// <summary>
		/// Private copy of the range being played, so SetActiveRangeEndAction changes only this
		/// play; null when no range restricts the time.
		/// </summary>
		TimelineRangeEntry activeRange = null;
		TimelineRange defaultRange = null;
		
		TimelineController.ThreadCallbackDelegate threadCallback;
		TimelineController.EventCallbackDelegate eventCallback;
		TimelineController.JumpCallbackDelegate jumpCallback;
		TimelineController.RangeCallbackDelegate rangeCallback;
		/// <summary>
		/// State of a paused callback: the event data to resend, or the cmdList index of the jump
		/// to retry (-1 when none), plus the modifier's inheritMethod to restore when the wait
		/// ends.
		/// </summary>
		TimelineEventCallbackData waitEventCbData = null;
		TimeModifier.InheritMethods waitInheritMethod;
		int waitJumpIndex = -1;
		
		TimeModifierRef timeModifierRef = new TimeModifierRef(true);
 

		/// <summary>
		/// Reading returns the modifier's current time; writing goes through SetLocalTime, which
		/// also ends pending waits and may complete the active range.
		/// </summary>
		public float Time
		{
			get
			{
				TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);

				return timeModifier.Time;
			}
			
			set
			{
				SetLocalTime(value);
			}
		}


		/// <summary>
		/// Gets the default start time, this is required because there could have been callback that
		/// alters the start offset.
		/// </summary>
		/// <value>
		/// The default start time.
		/// </value>
		public float DefaultStartTime
		{
			get
			{
				TimelineRange defaultRange = this.DefaultRange;
				
				if (defaultRange)
				{
					// Returns the start of the gathered range entry rather than anything read from
					// the TimelineRange component; 0 when there is no default range or no entry
					// for it.
					TimelineRangeEntry timelineRangeEntry = rangeEntryList.Find(x => x.timelineRange == defaultRange);
					
					if (timelineRangeEntry != null)
						return timelineRangeEntry.startTime;
				}
				
				return 0.0f;
			}
		}


		public TimeModifier GetTimeModifierComponent()
		{
			return timeModifierRef.GetTimeModifierComponent(this);
		}


		public TimelineController.ThreadCallbackDelegate ThreadCallback
		{
			set
			{
				threadCallback = value;
			}
			
			get
			{
				return threadCallback;
			}
		}
		
		
		public TimelineController.EventCallbackDelegate EventCallback
		{
			set
			{
				eventCallback = value;
			}
			
			get
			{
				return eventCallback;
			}
		}
		
		
		public TimelineController.JumpCallbackDelegate JumpCallback
		{
			set
			{
				jumpCallback = value;
			}
			
			get
			{
				return jumpCallback;
			}
		}
		
		
		public TimelineController.RangeCallbackDelegate RangeCallback
		{
			set
			{
				rangeCallback = value;
			}
			
			get
			{
				return rangeCallback;
			}
		}


		/// <summary>
		/// Copies the event, jump and range callbacks from another controller; the thread callback
		/// is not copied.
		/// </summary>
		public void CopyDelegates(TimelineController srcTimelineCtrl)
		{
			eventCallback = srcTimelineCtrl.eventCallback;
			jumpCallback = srcTimelineCtrl.jumpCallback;
			rangeCallback = srcTimelineCtrl.rangeCallback;
		}


		public TimelineRange DefaultRange
		{
			get
			{
				// Resolves the identifier only against ranges already gathered; a miss leaves the
				// cache null so a later read tries again.
				if (defaultRange == null && defaultRangeIdentifer != null)
				{
					foreach (TimelineRangeEntry rangeEntry in rangeEntryList)
					{
						if (rangeEntry.identifier == defaultRangeIdentifer)
						{
							defaultRange = rangeEntry.timelineRange;
							break;
						}
					}
				}
				
				return defaultRange;
			}
			
			set
			{
				// The cached range is kept even if no gathered entry matches; the identifier is
				// only remembered when PlayRange found an entry and started playing it. Setting
				// null forgets both.
				defaultRange = value;
				
				if (defaultRange != null)
				{
					if (PlayRange(defaultRange.identifier))
						defaultRangeIdentifer = defaultRange.identifier;
				}
				else
				{
					defaultRangeIdentifer = null;
				}
			}
		}
		
		
		public TimelineRangeEntry ActiveRange
		{
			get
			{
				return activeRange;
			}
		}
		

		/// <summary>
		/// Changes only the current play's copy, not the gathered entry or the TimelineRange
		/// component.
		/// </summary>
		public void SetActiveRangeEndAction(TimelineRange.EndAction endAction)
		{
			if (activeRange != null)
				activeRange.endAction = endAction;
		}
		
		
#region PublicInspectorFunctions
		public int GetThreadAnimationCount()
		{
			return threadAnimations.Length;
		}
		
		
		public int GetThreadAnimationIndex(int threadID)
		{
			// Returns -1 when no thread has this ID.
			int index = Array.FindIndex(threadAnimations, 
				delegate(TimelineThreadAnimation x)
				{
					return x.threadID == threadID;
				});
				
			return index;
		}
		
		
		//when adding a new threadanimation or selecting a new one, call this function to get a free 
		//thread ID for the new or updated chanid
		public int GetNextFreeThreadID()
		{
			//start at the current freeID
			int freeID = nextFreeThreadID;
			
			// Scans all threads so the result is above every ID in use even if the counter fell
			// behind; IDs 3 and 7 with nextFreeThreadID 2 return 8 and leave the counter at 9.
			foreach(TimelineThreadAnimation threadAnimation in threadAnimations)
			{
				freeID = Mathf.Max(threadAnimation.threadID + 1, freeID);
			}
			
			nextFreeThreadID = freeID + 1;
			
			return freeID;
		}
		
		
		/// <summary>
		/// Makes threadID name an animation owned by threadComponent and rewrites it through the
		/// ref. An ID owned by another component is deep-cloned for this component under a new ID;
		/// an unknown ID gets a fresh animation spanning the timeline's startTime to endTime; both
		/// are appended. A matching owner returns the existing animation unchanged, and a clone
		/// that returns null leaves the other component's animation as the result.
		/// </summary>
		public TimelineThreadAnimation ValidateThreadID(ref int threadID, TimelineThread threadComponent)
		{
			// Copied because an anonymous delegate cannot capture a ref parameter.
			int nonRefThreadID = threadID;
			
			TimelineThreadAnimation timelineThreadAnimation = System.Array.Find(threadAnimations,
				delegate(TimelineThreadAnimation x)
				{
					return x.threadID == nonRefThreadID;
				});
			
			if (timelineThreadAnimation != null)
			{	
				if (timelineThreadAnimation.threadComponent != threadComponent)
				{
					TimelineThreadAnimation newTTA = timelineThreadAnimation.DeepClone(threadComponent);
				
					if (newTTA != null)
					{
						//make a new threadAnimation with the new threadID
						threadID = GetNextFreeThreadID();
						newTTA.threadID = threadID;
						
						newTTA.threadComponent = threadComponent;
						
						int newSize = threadAnimations.Length + 1;
						// Array.Resize allocates a new array and assigns it to the field; the old
						// array is not grown in place.
						Array.Resize(ref threadAnimations, newSize);
						threadAnimations[newSize - 1] = newTTA;
						
						return newTTA;
					}
				}
			}
			else
			{
				TimelineThreadAnimation newTTA = new TimelineThreadAnimation();

				if (newTTA != null)
				{
					threadID = GetNextFreeThreadID();
					newTTA.threadID = threadID;
					newTTA.startTime = this.startTime;
					newTTA.endTime = this.endTime;
					newTTA.threadComponent = threadComponent;
					
					int newSize = threadAnimations.Length + 1;
					Array.Resize(ref threadAnimations, newSize);
					threadAnimations[newSize - 1] = newTTA;
					
					return newTTA;
				}
			}
			
			return timelineThreadAnimation;
		}
		
		
		public TimelineThreadAnimation GetThreadAnimation(int threadID)
		{
			return System.Array.Find(threadAnimations, 
				delegate(TimelineThreadAnimation x)
				{
					return x.threadID == threadID;
				});
		}
		
		
		public TimelineThreadAnimation GetThreadAnimation(TimelineThread threadComponent)
		{
			return System.Array.Find(threadAnimations, 
				delegate(TimelineThreadAnimation x)
				{
					return x.threadComponent == threadComponent;
				});
		}
#endregion 


		/// <summary>
		/// Ensures a TimeModifier exists on this object, adding one if needed, copies the timeline
		/// bounds into its clamp range, then deactivates every thread whose object is active so
		/// threads stay hidden until a decoder activates them.
		/// </summary>
		public void Awake()
		{
			TimeModifier timeModifier = GetComponent<TimeModifier>();
			
			if (timeModifier == null)
				timeModifier = gameObject.AddComponent<TimeModifier>();
			
			timeModifier.clampStartTime = startTime;
			timeModifier.clampEndTime = endTime;
			
			foreach (TimelineThreadAnimation animation in threadAnimations)
			{
				if (animation.threadComponent && animation.threadComponent.gameObject.activeSelf)
					animation.threadComponent.SetActive(false);
			}
		}

		
		void OnDestroy()
		{
			cmdList = null;
			jumpEntryList = null;
			rangeEntryList.Clear();
			activeRange = null;
			defaultRange = null;
			threadCallback = null;
			eventCallback = null;
			jumpCallback = null;
			rangeCallback = null;
		}

		
		void OnEnable()
		{
			// Resets the previous-frame state so the first Update decodes from scratch.
			prevTime = -1.0f;
			prevIncrements = 0;
			
			// Must run before the default range lookup below, because it fills rangeEntryList.
			BuildCmdList();
			
			TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);
			
			// SetLocal makes the next Update take the current increment count as the previous one
			// and rebuild the active set with DecodeCmdListSetTime instead of walking from
			// prevTime.
			timeModifier.updateMethod = TimeModifier.UpdateMethods.SetLocal;
			
			foreach (TimelineThreadAnimation animation in threadAnimations)
			{
				if (animation.threadComponent && animation.threadComponent.gameObject.activeSelf)
					animation.threadComponent.SetActive(false);
			}
			
			// A range set through PlayRange before enabling is kept; otherwise the default range,
			// if one resolves, starts playing.
			if (activeRange == null)
			{
				TimelineRange defaultRange = this.DefaultRange;
				
				if (defaultRange)
					PlayRange(defaultRange.identifier);
			}
		}
		
		
		/// <summary>
		/// Lets each active thread's TimelineObjectReference react, hides the thread, then drops
		/// the active set and the active range; prevTime and prevIncrements are reset so the next
		/// enable decodes fresh.
		/// </summary>
		void OnDisable()
		{
			for (int i = 0; i < activeThreadCount; i++)
			{
				TimelineThreadAnimation threadAnimation = activeTimelineThreads[i];
				
				if (threadAnimation != null)
				{
					var timelineThread = threadAnimation.threadComponent;
					
					if (timelineThread != null)
					{
						TimelineObjectReference reference = timelineThread.GetComponent<TimelineObjectReference>();
						
						if (reference != null)
							reference.OnDisableReference();
					}
					
					if (timelineThread != null)
						timelineThread.SetActive(false);
				}
			}
			
			activeRange = null;
			activeThreadCount = 0;
			activeTimelineThreads = null;
			prevTime = -1.0f;
			prevIncrements = 0;
		}
		

		public void Update()
		{
			TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);

			// A paused event callback is asked again each frame, and the frame stops here while it
			// answers Pause, Restart or TimeModified.
			if (waitEventCbData != null)
			{
				if (InvokeEventCallback(waitEventCbData))
					return;
			}
			
			// Retries the paused jump command. The rest of Update runs only in the frame where the
			// jump is taken; a renewed pause or an ignored jump ends the frame early, and an
			// ignored jump also clears the wait.
			if (waitJumpIndex >= 0)
			{
				if (!ProcessTimeJump(ref cmdList[waitJumpIndex], timeModifier.Time))
					return;
			}
			
			// Nothing is decoded while the modifier's startDelay is positive.
			if (timeModifier.startDelay > 0.0f)
				return;

			float newTime = timeModifier.Time;
			
#region ClampModes
			// Local copies: a range with its own end action overrides the clamp mode and bounds
			// for this frame only, without changing the modifier's clamp settings.
			TimeModifier.ClampModes clampMode = timeModifier.ClampMode;
			int increments = timeModifier.Increments;
			int prevIncrements = this.prevIncrements;
			float clampStartTime = timeModifier.clampStartTime;
			float clampEndTime = timeModifier.clampEndTime;
			TimeModifier.UpdateMethods updateMethod = timeModifier.updateMethod;
			
			// In the first frame after SetLocal, the increments are taken as unchanged, the method
			// goes back to Update, and range end handling is skipped.
			if (timeModifier.updateMethod == TimeModifier.UpdateMethods.SetLocal)
			{
				prevIncrements = increments;
				timeModifier.updateMethod = TimeModifier.UpdateMethods.Update;
			}
			else if (activeRange != null)
			{
				// The range callback may call back into this controller, for example SetLocalTime,
				// and clear activeRange, hence the second null check.
				if (rangeCallback != null)
					InvokeRangeCallback(activeRange.timelineRange, TimelineRangeCallbackData.CallbackTypes.OnUpdate);
				
				if (activeRange != null)
				{
					TimelineRange.EndAction endAction = activeRange.endAction;
					
					// With the Default end action, leaving the range window in either direction
					// completes it, which may chain into its endPlayRange.
					if (endAction == TimelineRange.EndAction.Default)
					{
						if (newTime < activeRange.startTime || newTime >= activeRange.endTime)
							InvokeRangeOnComplete();
					}
					else
					{
						// Loop and Pause keep the time inside the range by decoding it against the
						// range bounds; DecodeTime gets the time relative to the range start and
						// reports the increment count through its out parameter.
						clampStartTime = activeRange.startTime;
						clampEndTime = activeRange.endTime;
					
						if (endAction == TimelineRange.EndAction.Loop)
							clampMode = TimeModifier.ClampModes.Loop;
						else if (endAction == TimelineRange.EndAction.Pause)
							clampMode = TimeModifier.ClampModes.Clamp;
					
						float decodedTime = TimeModifier.DecodeTime(clampStartTime, clampEndTime, clampMode, newTime - clampStartTime, out increments);
					
						// The modifier is rewritten only when decoding moved the time or changed
						// the increment count.
						if (decodedTime != newTime || prevIncrements != increments)
						{
							timeModifier.SetLocalTime(decodedTime);
							timeModifier.updateMethod = TimeModifier.UpdateMethods.Update;
						}
						else if (decodedTime < clampStartTime || decodedTime >= clampEndTime)
						{
							if (endAction == TimelineRange.EndAction.Default)
								InvokeRangeOnComplete();
						}
				
						newTime = decodedTime;
					}
				}
			}

			// At the end of the timeline onEndAction runs; Destroy and Disable end the frame,
			// while None falls through to the bound below.
			if (newTime > endTime - endtimeClampTolerance)
			{
				if (ProcessOnEndAction())
					return;
			}
			
			// Bounds the time by startTime and endTime minus the tolerance before any decoding.
			newTime = Math.Limit(newTime, startTime, endTime - endtimeClampTolerance);
#endregion
			
			// Set when a decoder or ProcessThreads reports that a callback or jump moved the time;
			// the remaining wrap steps are then abandoned and the time is re-read below.
			bool hasChangedLocalTime = false;

			// After SetLocal the active set is rebuilt by scanning from the first command rather
			// than walking from prevTime.
			if (updateMethod == TimeModifier.UpdateMethods.SetLocal)
			{
				hasChangedLocalTime = DecodeCmdListSetTime(newTime);
			}
			else
			{
				// Number of wraps since the last frame. Zero means the time moved within one pass,
				// so a single forward or backward walk from prevTime is enough.
				int incrDelta = increments - prevIncrements;
			
				if (incrDelta == 0)
				{
					if (newTime > prevTime)
						hasChangedLocalTime = DecodeCmdListForward(newTime);
					else if (newTime < prevTime)
						hasChangedLocalTime = DecodeCmdListBackward(newTime);
				}
				else
				{
					const float boundsExcludeEndTime = endtimeClampTolerance;
					// Wrap walks stop just below the clamp end, so commands ending exactly at
					// clampEndTime are not passed.
					float clampEndTimeTolerance = clampEndTime - boundsExcludeEndTime;
					
					// Each forward wrap is replayed as a full pass: walk to the end, animate the
					// threads there, rescan at the start and animate again. With prevIncrements 3
					// and increments 5 this runs two passes before the final forward walk to
					// newTime.
					if (clampMode == TimeModifier.ClampModes.Loop)
					{
						// Backward wraps mirror this: walk back to the start, rescan just below
						// the end, and finish with a backward walk down to newTime.
						if (incrDelta < 0)
						{
							for (; incrDelta < 0; incrDelta++)
							{
								hasChangedLocalTime = DecodeCmdListBackward(clampStartTime);
								if (hasChangedLocalTime) break;
								hasChangedLocalTime = ProcessThreads(clampStartTime);
								if (hasChangedLocalTime) break;
								hasChangedLocalTime = DecodeCmdListSetTime(clampEndTimeTolerance);
								if (hasChangedLocalTime) break;
								hasChangedLocalTime = ProcessThreads(clampEndTime);
								if (hasChangedLocalTime) break;
							}
								
							
							if (!hasChangedLocalTime)
							{
								hasChangedLocalTime = DecodeCmdListBackward(newTime);
							}
						}
						else
						{
							for (; incrDelta > 0; incrDelta--)
							{
								hasChangedLocalTime = DecodeCmdListForward(clampEndTimeTolerance);
								if (hasChangedLocalTime) break;
								hasChangedLocalTime = ProcessThreads(clampEndTimeTolerance);
								if (hasChangedLocalTime) break;
								hasChangedLocalTime = DecodeCmdListSetTime(clampStartTime);
								if (hasChangedLocalTime) break;
								hasChangedLocalTime = ProcessThreads(clampStartTime);
								if (hasChangedLocalTime) break;
							}
						}
						
						// Only forward wraps end with this forward walk; backward wraps have
						// already walked down to newTime.
						if (!hasChangedLocalTime && increments > prevIncrements)
						{
							hasChangedLocalTime = DecodeCmdListForward(newTime);
						}
					}
					else if (clampMode == TimeModifier.ClampModes.PingPong)
					{
						// Odd increment counts run in reverse, so the first leg's direction
						// follows the parity of prevIncrements and flips after every bounce.
						// prevIncrements 1 and increments 3 walk back to the start, then forward
						// to the end, then backward to newTime.
						bool invertDir = ((prevIncrements & 1) == 1);
						
						if (incrDelta < 0)
						{
							// Moving to an earlier increment count crosses the same bounces in the
							// opposite order, so the starting direction flips and the count is
							// made positive.
							invertDir = !invertDir;
							incrDelta = -incrDelta;
						}
							
						for (; incrDelta > 0; incrDelta--)
						{
							if (invertDir)
								hasChangedLocalTime = DecodeCmdListBackward(clampStartTime);
							else
								hasChangedLocalTime = DecodeCmdListForward(clampEndTimeTolerance);
								
							if (hasChangedLocalTime) break;
							hasChangedLocalTime = ProcessThreads(invertDir ? clampStartTime : clampEndTimeTolerance);
							if (hasChangedLocalTime) break;
								
							invertDir = !invertDir;
						}
							
						if (!hasChangedLocalTime)
						{
							if (invertDir)
								hasChangedLocalTime = DecodeCmdListBackward(newTime);
							else
								hasChangedLocalTime = DecodeCmdListForward(newTime);
						}
					}
					else
					{
						// Any other clamp mode is walked once from prevTime, as in the case
						// without wraps.
						if (newTime > prevTime)
							hasChangedLocalTime = DecodeCmdListForward(newTime);
						else if (newTime < prevTime)
							hasChangedLocalTime = DecodeCmdListBackward(newTime);
					}
				}
			}

			// A callback or jump changed the time, so the time and increments are re-read and the
			// active set is rebuilt from the first command at the new time.
			if (hasChangedLocalTime)
			{
				newTime = timeModifier.Time;
				
				DecodeCmdListSetTime(newTime);
				increments = timeModifier.Increments;
			}
				
			// Threads are animated once at the final time; if an enable or disable event moves the
			// time, the commands are rescanned again at that time.
			if (ProcessThreads(newTime))
			{
				newTime = timeModifier.Time;
				DecodeCmdListSetTime(newTime);
				increments = timeModifier.Increments;
			}
			
			// Stored after all adjustments, so the next frame walks from where this one actually
			// ended.
			prevTime = newTime;
			this.prevIncrements = increments;
			
			// Re-arms the repeat counter of every jump whose window no longer contains the time.
			ResetTimeJumps(newTime);
		}
		
		
		/// <summary>
		/// The isSeeking argument is not used; this overload runs the normal Update.
		/// </summary>
		public void Update(bool isSeeking)
		{
			Update();
		}
		
		
		/// <summary>
		/// Animates every active thread at newTime and packs the array in place: threads whose
		/// Animate returns true slide down to the next free slot, the others are cleared. Slots [A,
		/// B, C] where only B stops give [A, C, null] and activeThreadCount 2. OnEnable and
		/// OnDisable events fire on the transition, judged by IsActiveInHierarchy before Animate.
		/// </summary>
		bool ProcessThreads(float newTime)
		{
			if (activeTimelineThreads == null)
				return true;

			bool returnVal = false;
			int activeCount = 0;
			
			// n is read once, before any callback can run.
			for (int i = 0, n = activeThreadCount; i < n; i++)
			{
				TimelineThreadAnimation threadAnimation = activeTimelineThreads[i];
				TimelineThread thread = threadAnimation != null ? threadAnimation.threadComponent : null;
				
				if (thread != null)
				{
					bool isThreadActive = thread.IsActiveInHierarchy;
					
					if (thread.Animate(newTime, isSeeking))
					{
						if (!isThreadActive && thread.eventObject != null)
						{
							TimelineEvent timelineEvent = thread.eventObject;
							
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEnable))
								returnVal |= InvokeEventCallback(threadAnimation, timelineEvent, TimelineEvent.EventTypes.OnEnable);
						}
						
						// A callback may have disabled the controller, which nulls the array; stop
						// before touching it.
						if (activeTimelineThreads == null)
							return true;
							
						if (activeCount != i)
						{
							activeTimelineThreads[activeCount] = threadAnimation;
							activeTimelineThreads[i] = null;
						}
						
						activeCount++;
						continue;
					}
					
					if (isThreadActive && thread.eventObject != null)
					{
						TimelineEvent timelineEvent = thread.eventObject;
						
						if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnDisable))
							returnVal |= InvokeEventCallback(threadAnimation, timelineEvent, TimelineEvent.EventTypes.OnDisable);
					}
				}
				
				if (activeTimelineThreads == null)
					return true;
					
				activeTimelineThreads[i] = null;
			}
			
			activeThreadCount = activeCount;
			
			return returnVal;
		}
		
		
		/// <summary>
		/// Rebuilds the active set by scanning from the first command up to newTime, appending each
		/// thread whose window contains newTime without firing events for the commands passed on
		/// the way. Threads already in the array stay until ProcessThreads drops those whose
		/// Animate returns false. The scan stops at the first command not yet reached, leaving
		/// cmdOffset there for the next forward walk.
		/// </summary>
		bool DecodeCmdListSetTime(float newTime)
		{
			if (activeTimelineThreads == null)
				return true;
			
			cmdOffset = 0;
			
			int i;
			float eventMinorEpsilon = 0.001f;
			
			while (cmdOffset < cmdList.Length)
			{
				TimelineCmd cmd = cmdList[cmdOffset];
				
				if (cmd.isStartTime)
				{
					if (newTime < cmd.startTime)
						break;
					
					if (newTime < cmd.endTime)
					{
						for (i = 0; i < activeThreadCount; i++)
						{
							if (activeTimelineThreads[i] == cmd.attrController)
								break;
						}
						
						if (i == activeThreadCount)
						{
							activeTimelineThreads[activeThreadCount] = cmd.attrController;
							activeThreadCount++;
						}
						
						if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
						{
							TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;
						
							// Unity's overloaded bool test is false for a destroyed component;
							// this turns such a reference into a real null.
							if (!timelineEvent)
								timelineEvent = null;
						
							if (timelineEvent)
							{
								// OnStartTime fires here only when newTime sits within
								// eventMinorEpsilon above the start and prevTime was at least that
								// far past it, as with start 2.0, newTime 2.0005 and prevTime 3.0;
								// a time arriving from before the start does not fire it here.
								if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnStartTime) && 
									newTime - cmd.startTime < eventMinorEpsilon && 
									prevTime - cmd.startTime >= eventMinorEpsilon && 
									InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnStartTime))
									return true;
								
								// OnEndTime mirrors this: newTime within eventMinorEpsilon below
								// the end while prevTime was at least that far before it, as with
								// end 5.0, newTime 4.9995 and prevTime 4.0.
								if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEndTime) && 
									cmd.endTime - newTime < eventMinorEpsilon && 
									cmd.endTime - prevTime >= eventMinorEpsilon && 
									InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnEndTime))
									return true;
							}
						}
					}
				}
				else
				{
					if (newTime < cmd.endTime)
						break;
				}
				
				cmdOffset++;
			}
			
			return UpdateTimejumps(newTime);
		}


		/// <summary>
		/// Advances cmdOffset over every command reached since the last walk. A reached start
		/// command adds its thread if the time is still inside the window and fires OnStartTime
		/// when prevTime was before the start; a passed end command fires OnEndTime, and the
		/// cursor, not prevTime, keeps that from repeating. Any callback or jump that changes the
		/// time returns true at once, leaving cmdOffset on that command.
		/// </summary>
		bool DecodeCmdListForward(float newTime)
		{
			// A backward walk can leave the cursor at -1.
			if (cmdOffset < 0)
				cmdOffset = 0;

			while (cmdOffset < cmdList.Length)
			{
				TimelineCmd cmd = cmdList[cmdOffset];
				
				if (cmd.isStartTime)
				{
					if (newTime < cmd.startTime)
						break;
				
					if (newTime >= cmd.startTime && newTime < cmd.endTime)
					{
						int i;
						
						for (i = 0; i < activeThreadCount; i++)
						{
							if (activeTimelineThreads[i] == cmd.attrController)
								break;
						}
						
						if (i == activeThreadCount)
						{
							activeTimelineThreads[activeThreadCount] = cmd.attrController;
							activeThreadCount++;
						}
					}
				
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents &&
						newTime >= cmd.startTime && prevTime < cmd.startTime)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;
						
						if (timelineEvent && timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnStartTime) && 
							InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnStartTime))
							return true;
					}
					
					// ProcessTimeJump takes a jump from a start command only for forward jumps (to
					// the thread's end) and from an end command only for backward jumps (to its
					// start).
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasTimeJumps) == TimelineCmd.CmdFlags.hasTimeJumps &&
						ProcessTimeJump(ref cmd, newTime))
						return true;
				}
				else
				{
					if (newTime < cmd.endTime)
						break;
					
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;
						
						if (timelineEvent && timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEndTime) && 
							InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnEndTime))
							return true;
					}

					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasTimeJumps) == TimelineCmd.CmdFlags.hasTimeJumps &&
						ProcessTimeJump(ref cmd, newTime))
						return true;
				}

				cmdOffset++;
			}
			
			return UpdateTimejumps(newTime);
		}
		
		
		/// <summary>
		/// Mirror of the forward walk, moving cmdOffset down. An end command whose time is no
		/// longer reached re-adds its thread when newTime is back inside the window and fires
		/// OnEndTime; a start command the time has fallen to or below fires OnStartTime. Backward
		/// walks take no jumps.
		/// </summary>
		bool DecodeCmdListBackward(float newTime)
		{
			// A forward walk to the end leaves the cursor at cmdList.Length; with an empty list
			// this gives -1 and nothing is scanned.
			if (cmdOffset >= cmdList.Length)
				cmdOffset = cmdList.Length - 1;
		
			while (cmdOffset >= 0)
			{
				TimelineCmd cmd = cmdList[cmdOffset];
				
				if (cmd.isStartTime)
				{
					if (newTime > cmd.startTime)
						break;
					
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;
						
						if (timelineEvent && timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnStartTime) && 
							InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnStartTime))
							return true;
					}
				}
				else
				{
					if (newTime >= cmd.endTime)
						break;

					if (newTime >= cmd.startTime)
					{
						int i;
						
						for (i = 0; i < activeThreadCount; i++)
						{
							if (activeTimelineThreads[i] == cmd.attrController)
								break;
						}
						
						if (i == activeThreadCount)
						{
							activeTimelineThreads[activeThreadCount] = cmd.attrController;
							activeThreadCount++;
						}
					}

					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;
						
						if (timelineEvent && timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEndTime) && 
							InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnEndTime))
							return true;
					}
				}

				cmdOffset--;
			}
			
			return UpdateTimejumps(newTime);
		}
		

		/// <summary>
		/// Sends OnComplete for the active range and clears it. If the range names an endPlayRange
		/// that has a gathered entry, that entry plays with its own end action and becomes the
		/// cached default range; defaultRangeIdentifer is left unchanged.
		/// </summary>
		private void InvokeRangeOnComplete()
		{
			TimelineRange range = activeRange.timelineRange;
			InvokeRangeCallback(range, TimelineRangeCallbackData.CallbackTypes.OnComplete);
			activeRange = null;
			
			TimelineRange play = range.endPlayRange;
			
			if (play)
			{
				TimelineRangeEntry rangeEntry = GetTimelineRangeEntry(play);

				if (rangeEntry != null)
				{
					PlayRange(rangeEntry, rangeEntry.endAction);
					defaultRange = play;
				}
			}
		}
		
		
		/// <summary>
		/// Names the thread animation that owns the range's TimelineThread, or null when none
		/// matches or the component was destroyed; nothing is sent for a null range or when no
		/// range callback is set.
		/// </summary>
		void InvokeRangeCallback(TimelineRange timelineRange, TimelineRangeCallbackData.CallbackTypes CallbackType)
		{
			if (timelineRange != null)
			{
				TimelineThreadAnimation attrController = null;
				
				if (timelineRange)
					attrController = GetThreadAnimation(timelineRange.GetComponent<TimelineThread>());
				
				TimelineRangeCallbackData rangeCallbackData = new TimelineRangeCallbackData(this, attrController, CallbackType);
				
				if (rangeCallback != null)
					rangeCallback(rangeCallbackData);
			}
		}
		
		
		/// <summary>
		/// Returns true when the callback reported a change, when the controller was disabled
		/// meanwhile (array gone), or when the modifier's updateMethod is SetLocal. With no event
		/// callback set, only the last two checks apply.
		/// </summary>
		bool InvokeEventCallback(TimelineThreadAnimation attrController, TimelineEvent timelineEvent, TimelineEvent.EventTypes eventType)
		{
			if (eventCallback != null)
			{
				TimelineEventCallbackData eventCallbackData = new TimelineEventCallbackData(this, attrController, eventType);
				
				if (InvokeEventCallback(eventCallbackData))
					return true;
			}
			
			if (activeTimelineThreads == null)
				return true;
			
			TimeModifier timeModifier= (this as MonoBehaviour).TimeModifier(timeModifierRef);
			
			if (timeModifier.updateMethod == TimeModifier.UpdateMethods.SetLocal)
				return true;
			
			return false;
		}
		
		
		public delegate TimelineEventCallbackData.ReturnType EventCallbackDelegate(TimelineEventCallbackData cbData);
		
		/// <summary>
		/// Expects eventCallback to be set. Pause snaps the time to the thread's start or end for
		/// start and end events, stores the data for Update to resend, saves inheritMethod and sets
		/// it to Managed; a Pause while already waiting changes nothing. Restart sets the time to 0
		/// and TimeModified only reports the change. Any answer other than Pause ends an existing
		/// wait and restores the saved inheritMethod.
		/// </summary>
		bool InvokeEventCallback(TimelineEventCallbackData cbData)
		{
			TimelineEventCallbackData.ReturnType returnVal = eventCallback(cbData);
			bool ret = false;
	
			switch (returnVal)
			{
			case TimelineEventCallbackData.ReturnType.Pause:
				if (waitEventCbData == null)
				{
					TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);

					// The time is snapped before waitEventCbData is stored, because SetLocalTime
					// ends any wait it finds.
					if (cbData.EventType == TimelineEvent.EventTypes.OnStartTime)
						this.SetLocalTime(cbData.TimelineThreadAnimation.startTime);
					else if (cbData.EventType == TimelineEvent.EventTypes.OnEndTime)
						this.SetLocalTime(cbData.TimelineThreadAnimation.endTime);
						
					waitEventCbData = cbData;												

					waitInheritMethod = timeModifier.inheritMethod;
					timeModifier.inheritMethod = TimeModifier.InheritMethods.Managed;
				}
				return true;
				
			case TimelineEventCallbackData.ReturnType.Restart:
				this.SetLocalTime(0.0f);
				ret = true;
				break;
				
			case TimelineEventCallbackData.ReturnType.TimeModified:
				ret = true;
				break;
			}
	
			if (waitEventCbData != null)
			{
				waitEventCbData = null;
				TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);
				timeModifier.inheritMethod = waitInheritMethod;
			}
			
			return ret;
		}
		
		
		/// <summary>
		/// Needs the command's thread component. Returns false when that thread has no
		/// TimelineJump, the jump has no index (jumpIndex &lt; 0) or there are no jump entries, and
		/// for a jump whose direction does not match the command kind.
		/// </summary>
		bool ProcessTimeJump(ref TimelineCmd cmd, float time)
		{
			TimelineJump timelineJump = cmd.attrController.threadComponent.GetComponent(typeof(TimelineJump)) as TimelineJump;
			
			if (timelineJump)
			{
				int jumpIdx = timelineJump.jumpIndex;
				
				if (jumpEntryList == null || jumpIdx < 0)
					return false;
					
				if (cmd.isStartTime)
				{
					if (timelineJump.jumpType == TimelineJump.JumpType.Forward)
						return ProcessTimeJumpCmd(ref jumpEntryList[jumpIdx], timelineJump, cmd.endTime);
						
					return false;
				}
				else if (timelineJump.jumpType == TimelineJump.JumpType.Backward)
				{
					return ProcessTimeJumpCmd(ref jumpEntryList[jumpIdx], timelineJump, cmd.startTime);
				}
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Applies one jump unless the jump callback vetoes it. A non-negative repeatCount counts
		/// remaining uses: count 2 allows jumps at 2 to 1 and 1 to 0 and refuses at 0 to -1. A
		/// negative count is reloaded from the component and the jump is taken, so a component
		/// count below zero jumps every time, and after a refusal the next call reloads and jumps
		/// again.
		/// </summary>
		bool ProcessTimeJumpCmd(ref TimelineJumpEntry jumpCmd, TimelineJump timelineJump, float newTime)
		{
			if (jumpCallback != null)
			{
				// The jump callback data carries no thread animation.
				TimelineJumpCallbackData jumpCbData = new TimelineJumpCallbackData(this, null, timelineJump);
				
				if (InvokeJumpCallback(jumpCbData))
					return false;
			}
			
			if (jumpCmd.repeatCount >= 0)
			{
				jumpCmd.repeatCount--;
				
				if (jumpCmd.repeatCount == -1)
					return false;
			}
			else
			{
				jumpCmd.repeatCount = timelineJump.repeatCount;
			}
			
			// Moves the time, rescans the active set at the target, and sets updateMethod to
			// Update so the next Update does not take the SetLocal path.
			this.SetLocalTime(newTime);
			DecodeCmdListSetTime(newTime);
			
			TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);
			timeModifier.updateMethod = TimeModifier.UpdateMethods.Update;
			
			return true;
		}
		
		
		/// <summary>
		/// Expects jumpCallback to be set; returns true when the jump must not be taken now. A
		/// Default answer becomes IgnoreJump for forward jumps. Pause stores the current cmdOffset
		/// in waitJumpIndex for Update to retry, saves inheritMethod and sets it to Managed; any
		/// other answer ends an existing wait.
		/// </summary>
		bool InvokeJumpCallback(TimelineJumpCallbackData cbData)
		{
			TimelineJumpCallbackData.ReturnType returnVal = jumpCallback(cbData);
			bool ret = false;
			
			if (returnVal == TimelineJumpCallbackData.ReturnType.Default && cbData.TimelineJump.jumpType == TimelineJump.JumpType.Forward)
				returnVal = TimelineJumpCallbackData.ReturnType.IgnoreJump;
			
			switch (returnVal)
			{
			case TimelineJumpCallbackData.ReturnType.Pause:
				{
					if (waitJumpIndex == -1)
					{
						TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);
						waitJumpIndex = this.cmdOffset;
						waitInheritMethod = timeModifier.inheritMethod;
						timeModifier.inheritMethod = TimeModifier.InheritMethods.Managed;
					}
					return true;
				}
				
			case TimelineJumpCallbackData.ReturnType.IgnoreJump:
				ret = true;
				break;
			}
			
			if (waitJumpIndex != -1)
			{
				waitJumpIndex = -1;
				TimeModifier timeModifier = (this as MonoBehaviour).TimeModifier(timeModifierRef);
				timeModifier.inheritMethod = waitInheritMethod;
			}
			
			return ret;
		}


		/// <summary>
		/// Runs only when jump entries exist and a jump callback is set. Each forward jump whose
		/// window strictly contains newTime is offered a jump to the end of that window, and the
		/// first one taken returns true. Each decoder ends with this call, so landing inside a
		/// forward jump's window by any route can trigger it.
		/// </summary>
		bool UpdateTimejumps(float newTime)
		{
			if (jumpEntryList != null && jumpCallback != null)
			{
				for (int jumpIdx = 0; jumpIdx < jumpEntryList.Length; jumpIdx++)
				{
					if (newTime > jumpEntryList[jumpIdx].startTime && newTime < jumpEntryList[jumpIdx].endTime &&
					    jumpEntryList[jumpIdx].timelineJump.jumpType == TimelineJump.JumpType.Forward &&
						ProcessTimeJumpCmd(ref jumpEntryList[jumpIdx], jumpEntryList[jumpIdx].timelineJump, jumpEntryList[jumpIdx].endTime))
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Reloads the repeat count of every jump whose window, start inclusive and end exclusive,
		/// does not contain newTime, so leaving a window re-arms its jump.
		/// </summary>
		void ResetTimeJumps(float newTime)
		{
			if (jumpEntryList != null)
			{
				for (int jumpIdx = 0; jumpIdx < jumpEntryList.Length; jumpIdx++)
				{
					if (newTime < jumpEntryList[jumpIdx].startTime || newTime >= jumpEntryList[jumpIdx].endTime)
					{
						TimelineJump timelineJump = jumpEntryList[jumpIdx].timelineJump;
						jumpEntryList[jumpIdx].repeatCount = timelineJump.repeatCount;
					}
				}
			}
		}
		
		
		/// <summary>
		/// Reloads the repeat count of every jump entry, whatever the time.
		/// </summary>
		void ResetAllTimeJumps()
		{
			if (jumpEntryList != null)
			{
				for (int jumpIdx = 0; jumpIdx < jumpEntryList.Length; jumpIdx++)
				{
					TimelineJump timelineJump = jumpEntryList[jumpIdx].timelineJump;
					jumpEntryList[jumpIdx].repeatCount = timelineJump.repeatCount;
				}
			}
		}

		
		/// <summary>
		/// Converts a timeline time into modifier time, subtracting clampStartTime when a clamp
		/// mode is set (clamp start 10 and time 12 give 2), and records the new increment count so
		/// the next Update sees no wrap. It also ends any pending event or jump wait, restoring
		/// inheritMethod. When the time lies outside the active range it sends OnComplete and
		/// clears the range, without the endPlayRange chaining of InvokeRangeOnComplete.
		/// </summary>
		void SetLocalTime(float localTime)
		{
			TimeModifier timeModifier = timeModifierRef.GetTimeModifierComponent(this);

			float modifierTime = localTime;
			if (timeModifier.ClampMode != TimeModifier.ClampModes.None)
				modifierTime -= timeModifier.clampStartTime;

			timeModifier.SetLocalTime(modifierTime);
			prevIncrements = timeModifier.Increments;
			
			if (waitEventCbData != null)
			{
				waitEventCbData = null;
				timeModifier.inheritMethod = waitInheritMethod;
			}
			
			if (waitJumpIndex >= 0)
			{
				waitJumpIndex = -1;
				timeModifier.inheritMethod = waitInheritMethod;
			}
			
			if (activeRange != null)
			{
				if (localTime < activeRange.startTime || localTime >= activeRange.endTime)
				{
					InvokeRangeCallback(activeRange.timelineRange, TimelineRangeCallbackData.CallbackTypes.OnComplete);
					activeRange = null;
				}
			}
		}
		
		
		/// <summary>
		/// Adds a range that has no TimelineRange component, playable through
		/// PlayRange(identifier). BuildCmdList clears rangeEntryList when it rebuilds, which
		/// happens on the first OnEnable and the first enable after OnDestroy.
		/// </summary>
		public void AddRange(string identifier, float startTime, float endTime, TimelineRange.EndAction endAction, TimelineRange.RangeFlags rangeFlags)
		{
			TimelineRangeEntry rangeEntry = new TimelineRangeEntry();
			rangeEntry.identifier = identifier;
			rangeEntry.endTime = endTime;
			rangeEntry.startTime = startTime;
			rangeEntry.rangeFlags = rangeFlags;
			rangeEntry.endAction = endAction;
			
			rangeEntryList.Add(rangeEntry);
		}


		/// <summary>
		/// Plays the first entry with this identifier using its own end action; false when none
		/// matches.
		/// </summary>
		public bool PlayRange(string identifier)
		{
			foreach (TimelineRangeEntry rangeEntry in rangeEntryList)
			{
				if (rangeEntry.identifier == identifier)
				{
					PlayRange(rangeEntry, rangeEntry.endAction);
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Same lookup, but this play uses the given end action instead of the entry's.
		/// </summary>
		public bool PlayRange(string identifier, TimelineRange.EndAction endAction)
		{
			foreach (TimelineRangeEntry rangeEntry in rangeEntryList)
			{
				if (rangeEntry.identifier == identifier)
				{
					PlayRange(rangeEntry, endAction);
					return true;
				}
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Plays an unnamed range given by times. It has no TimelineRange, so InvokeRangeCallback
		/// sends nothing for it.
		/// </summary>
		public void PlayRange(float startTime, float endTime, TimelineRange.EndAction endAction, TimelineRange.RangeFlags rangeFlags)
		{
			//create a temp range, and play that
			TimelineRangeEntry rangeEntry = new TimelineRangeEntry();
			rangeEntry.identifier = "<no name>";
			rangeEntry.endTime = endTime;
			rangeEntry.startTime = startTime;
			rangeEntry.rangeFlags = rangeFlags;
			rangeEntry.endAction = endAction;
			rangeEntry.timelineRange = null;
			
			// activeRange is replaced before SetLocalTime, so the new start time is checked
			// against the new range and does not complete it.
			activeRange = rangeEntry;
			
			float Time = rangeEntry.startTime;
			
			// RandomStartTime picks a start anywhere in the window; range 2 to 6 with Random.value
			// 0.25 starts at 3.
			if ((rangeEntry.rangeFlags & TimelineRange.RangeFlags.RandomStartTime) != 0)
				Time += UnityEngine.Random.value * (rangeEntry.endTime - rangeEntry.startTime - float.Epsilon);
			
			SetLocalTime(Time);
		}
		
		
		/// <summary>
		/// Plays a copy of the entry, so end-action changes stay with this play.
		/// </summary>
		void PlayRange(TimelineRangeEntry range, TimelineRange.EndAction endAction)
		{
			//create a temp range, and play that
			TimelineRangeEntry rangeEntry = new TimelineRangeEntry();
			rangeEntry.identifier = range.identifier;
			rangeEntry.endTime = range.endTime;
			rangeEntry.startTime = range.startTime;
			rangeEntry.rangeFlags = range.rangeFlags;
			rangeEntry.timelineRange = range.timelineRange;
			rangeEntry.endAction = endAction;
			
			activeRange = rangeEntry;
			
			float Time = rangeEntry.startTime;
			
			if ((rangeEntry.rangeFlags & TimelineRange.RangeFlags.RandomStartTime) != 0)
				Time += UnityEngine.Random.value * (rangeEntry.endTime - rangeEntry.startTime - float.Epsilon);
			
			SetLocalTime(Time);
		}
		
		
		public delegate void RangeCallbackDelegate(TimelineRangeCallbackData cbData);
		
		
		/// <summary>
		/// First entry gathered from this TimelineRange component, or null.
		/// </summary>
		internal TimelineRangeEntry GetTimelineRangeEntry(TimelineRange range)
		{
			return rangeEntryList.Find(x => x.timelineRange == range);
		}
		
		
		public enum OnEndActionType
		{
			None,
			Destroy,
			Disable,
		}
		
		
		/// <summary>
		/// Returns true when the object was destroyed or deactivated, which makes Update stop for
		/// this frame. Objects with a PoolObject component are handed to
		/// SceneManager.ObjectPools.Destroy; others go to UnityEngine.Object.Destroy.
		/// </summary>
		bool ProcessOnEndAction()
		{
			if (onEndAction == OnEndActionType.Destroy)
			{
				if (this.GetComponent<PoolObject>())
					SceneManager.ObjectPools.Destroy(gameObject);
				else
					UnityEngine.Object.Destroy(gameObject);
				return true;
			}
			else if (onEndAction == OnEndActionType.Disable)
			{
				gameObject.SetActive(false);
				return true;
			}
			
			return false;
		}


		/// <summary>
		/// When cmdList is null, turns every thread into commands. Threads with a TimelineRange
		/// become range entries; each other thread gets a start and an end command, flagged when it
		/// carries a TimelineEvent (also stored as its eventObject) or a TimelineJump. Commands are
		/// sorted by time, then by a key built from depth and threadID. Later calls keep the list
		/// and only re-link activeRange to the gathered entry of the same name. Every call
		/// reallocates the empty active-thread array and resets the cursor.
		/// </summary>
		void BuildCmdList()
		{
			if (cmdList == null)
			{
				// Static scratch list shared by all controllers; it is cleared before filling and
				// after the commands are copied out.
				List<TimelineThreadAnimationSortItem> sortListCmdList = TimelineController.sortListCmdList;
				sortListCmdList.Clear();
				sortListCmdList.Capacity = Math.Max(threadAnimations.Length * 2, sortListCmdList.Capacity);
				
				rangeEntryList.Clear();
				
				Transform rootTransform = this.transform;
				
				int rootThreadCount = -1;
				int jumpEntryCount = 0;

				foreach (TimelineThreadAnimation threadAnimation in threadAnimations)
				{
					TimelineThread threadComponent = threadAnimation.threadComponent;
					
					if (threadComponent != null)
					{
						GameObject threadGO = threadComponent.gameObject;
						
						TimelineRange range = threadGO.GetComponent<TimelineRange>();
						
						if (range != null)
						{
							TimelineRangeEntry rangeEntry = new TimelineRangeEntry();
							rangeEntry.identifier = range.identifier;
							rangeEntry.startTime = threadAnimation.startTime;
							rangeEntry.endTime = threadAnimation.endTime;
							rangeEntry.endAction = range.endAction;
							rangeEntry.rangeFlags = range.rangeFlags;
							rangeEntry.timelineRange = range;
							
							rangeEntryList.Add(rangeEntry);
							
							// Keeps an active range pointing at the newly gathered entry of the
							// same name.
							if (activeRange != null && activeRange.timelineRange != null && activeRange.identifier.CompareTo(rangeEntry.identifier) == 0)
								activeRange = rangeEntry;
						}
						else
						{
							TimelineCmd.CmdFlags cmdFlags = 0;
							
							TimelineEvent timelineEvent = threadGO.GetComponent<TimelineEvent>();
							
							if (timelineEvent && timelineEvent.EventType != TimelineEvent.EventTypesMask.None)
							{
								cmdFlags |= TimelineCmd.CmdFlags.hasEvents;
								
								threadComponent.eventObject = timelineEvent;
							}
							
							TimelineJump timelineJump = threadGO.GetComponent<TimelineJump>();
							
							if (timelineJump)
							{
								cmdFlags |= TimelineCmd.CmdFlags.hasTimeJumps;
								jumpEntryCount++;
							}
							
							// Depth key: parents between the thread and the controller plus the
							// controller's own depth from the scene root, counted once as
							// rootThreadCount. A thread two levels below a controller that has one
							// parent gets 1 + 2 = 3; a thread outside the controller's hierarchy
							// counts all its parents.
							int sortValue = 0;
							
							Transform parent = threadGO.transform.parent;
							
							while (parent)
							{
								if (parent == rootTransform)
								{
									if (rootThreadCount == -1)
									{
										rootThreadCount = 0;
										
										while (parent)
										{
											rootThreadCount++;
											parent = parent.parent;
										}
									}
									
									sortValue += rootThreadCount;
									break;
								}
								
								sortValue++;
								parent = parent.parent;
							}
							
							// threadID goes in the low 16 bits and depth above them, so at equal
							// times shallower threads sort first and threadID breaks ties; depth 3
							// and threadID 5 give 196613.
							sortValue = threadAnimation.threadID | (sortValue << 16);
							
							TimelineThreadAnimationSortItem cmd;
							
							cmd.sortTime = threadAnimation.startTime;
							cmd.attrController = threadAnimation;
							cmd.sortValue = sortValue;
							cmd.cmdFlags = cmdFlags;
							sortListCmdList.Add(cmd);

							// The same item is added again with the end time as its sort time;
							// being a struct, the first Add already stored its own copy.
							cmd.sortTime = threadAnimation.endTime;
							sortListCmdList.Add(cmd);
						}
					}
				}
				
				sortListCmdList.Sort(SortCmdListFunc);
				
				cmdList = new TimelineCmd[sortListCmdList.Count];
				jumpEntryList = jumpEntryCount > 0 ? new TimelineJumpEntry[jumpEntryCount] : null;
				
				int cmdIdx = 0;
				int jumpIdx = 0;
				
				foreach (TimelineThreadAnimationSortItem cmdItem in sortListCmdList)
				{
					TimelineThreadAnimation attrController = cmdItem.attrController;
					
					TimelineCmd cmd;
					
					cmd.startTime = attrController.startTime;
					cmd.endTime = attrController.endTime;
					// A command is a start command when its sort time equals the thread's start
					// time.
					cmd.isStartTime = attrController.startTime == cmdItem.sortTime;
					cmd.attrController = attrController;
					
					TimelineCmd.CmdFlags cmdFlags = cmdItem.cmdFlags;
					
					// Jump entries are made from start commands in sorted order, so jumpIndex
					// follows the threads' start times.
					if (cmd.isStartTime && (cmdFlags & TimelineCmd.CmdFlags.hasTimeJumps) != 0)
					{
						TimelineJump timelineJump = attrController.threadComponent.GetComponent<TimelineJump>();
						
						timelineJump.jumpIndex = jumpIdx;
						
						TimelineJumpEntry jumpEntry;
						jumpEntry.repeatCount = timelineJump.repeatCount;
						jumpEntry.startTime = cmd.startTime;
						jumpEntry.endTime = cmd.endTime;
						jumpEntry.timelineJump = timelineJump;
				
						jumpEntryList[jumpIdx] = jumpEntry;

						jumpIdx++;
					}
					
					cmd.cmdFlags = cmdFlags;

					cmdList[cmdIdx] = cmd;
					
					cmdIdx++;
				}
				
				sortListCmdList.Clear();
			}
			else if (activeRange != null && activeRange.timelineRange != null)
			{
				foreach (TimelineRangeEntry rangeEntry in rangeEntryList)
				{
					if (rangeEntry != null && activeRange.identifier.CompareTo(rangeEntry.identifier) == 0)
					{
						activeRange = rangeEntry;
						break;
					}
				}
			}

			// Half the command count is one slot per command-bearing thread, the most that can be
			// active at once.
			activeTimelineThreads = new TimelineThreadAnimation[cmdList.Length / 2];
			activeThreadCount = 0;
			
			cmdOffset = 0;
		}
		
		
		static List<TimelineThreadAnimationSortItem> sortListCmdList = new List<TimelineThreadAnimationSortItem>(256);


		/// <summary>
		/// Orders by sortTime, then by sortValue. List.Sort is not stable, so items equal in both
		/// end up in no fixed order.
		/// </summary>
		static int SortCmdListFunc(TimelineThreadAnimationSortItem c1, TimelineThreadAnimationSortItem c2)
		{
			if (c1.sortTime == c2.sortTime)
			{
				if (c1.sortValue == c2.sortValue)
					return 0;
				
				return c1.sortValue < c2.sortValue ? -1 : 1;
			}
			
			return (c1.sortTime < c2.sortTime) ? -1 : 1;
		}
		
		
		public delegate bool ThreadCallbackDelegate(TimelineThreadCallbackData cbData);
		
		
		public delegate TimelineJumpCallbackData.ReturnType JumpCallbackDelegate(TimelineJumpCallbackData cbData);
	}
}
