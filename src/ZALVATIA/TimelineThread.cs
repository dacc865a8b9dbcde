/*
 * Drives one timeline track's GameObject from a TimelineController. Each Animate call takes the
 * timeline time and shows the object only while that time lies inside the thread's start/end
 * window. It then applies the thread's animation curves to the transform, to particle emission or
 * to members reached through reflection, and keeps any particle system, audio source, animator or
 * nested controller in step. The controller and the thread animation are looked up lazily and
 * cached in controllerObject and threadAnimation. Curve arrays and reflection targets are built on
 * first use and stored on each TimelineAnimationProperty, and long curves are shared across
 * threads through a static weak dictionary keyed by hash code.
 */
using System;
using System.Reflection;
using UnityEngine;
using ZALVATIA.Utilities;
using Object = UnityEngine.Object;

namespace ZALVATIA
{
	/// <summary>
	/// ExecuteInEditMode makes Unity call Awake, OnDisable and OnDestroy in the editor as well, so
	/// the state resets below also run outside play mode.
	/// </summary>
	[ExecuteInEditMode]
	public sealed class TimelineThread : TimeModifier
	{
		/* Public fields */
		[SerializeField] int threadID;

		/// <summary>
		/// Cached controller, filled by GetTimelineController when null; it stays serialized so a
		/// found reference persists with the object.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		public TimelineController controllerObject;

		/// <summary>
		/// Not serialized; OnDestroy sets it to null.
		/// </summary>
		[NonSerialized]
		public TimelineEvent eventObject;

		/// <summary>
		/// When non-null, BuildHasComponentsList sets HasObjectReference, so Animate calls its
		/// enable/disable hooks and AnimateThreadComponents passes time to a controller on its
		/// instance.
		/// </summary>
		[NonSerialized]
		public TimelineObjectReference timelineObjectReference;

		/// <summary>
		/// Returns the value cached by the last Animate call, not a live query of the GameObject.
		/// </summary>
		public bool IsActiveInHierarchy { get { return isActiveInHierarchy; } }
		public TimelineThreadAnimation ThreadAnimation { get { return threadAnimation; } }
		/// <summary>
		/// StartTime and EndTime read only the cached animation and return 0 until it has been
		/// resolved; they never trigger a lookup.
		/// </summary>
		public float StartTime { get { return threadAnimation != null ? threadAnimation.startTime : 0; } }
		public float EndTime { get { return threadAnimation != null ? threadAnimation.endTime : 0; } }

		/* Private fields */
		private static WeakValueDictionary<int, AnimationCurve> animationCurveDictionary = new WeakValueDictionary<int, AnimationCurve>();

		/// <summary>
		/// Cached animation for threadID; null means GetThreadAnimation must resolve it again
		/// through the controller.
		/// </summary>
		private TimelineThreadAnimation threadAnimation;
		/// <summary>
		/// Bit flags combined in hasComponents so AnimateThreadComponents can skip components that
		/// are absent.
		/// </summary>
		[Flags]
		enum HasComponentTypes
		{
			HasAnimator = 1,
			HasAudioSource = 2,
			HasParticleSystem = 4,
			HasObjectReference = 8,
		}
		/// <summary>
		/// Snapshot of attached components, rebuilt only when the in-hierarchy state changes in
		/// Animate; 0 means there is nothing to sync.
		/// </summary>
		HasComponentTypes hasComponents;
		/// <summary>
		/// Last active state this thread set on its own GameObject; Animate toggles the object only
		/// when the window state differs from it.
		/// </summary>
		bool isLocalActive;
		/// <summary>
		/// In-hierarchy state seen at the last Animate, used to detect when the object-reference
		/// hooks must fire.
		/// </summary>
		bool isActiveInHierarchy;

		public int ThreadID
		{
			get
			{
				return threadID;
			}
			// The field is written first so the controller can adjust it through ref, and the
			// returned animation replaces the cache.
			set
			{
				threadID = value;
				TimelineController timelineController = GetTimelineController();
				if (timelineController != null)
				{
					threadAnimation = timelineController.ValidateThreadID(ref threadID, this);
				}
				else
				{
					threadAnimation = null;
				}
			}
		}

		/// <summary>
		/// Recording the state keeps Animate's change test in step, so a later Animate toggles the
		/// object and fires the thread callback only when the window state differs from this one.
		/// </summary>
		public void SetActive(bool active)
		{
			isLocalActive = active;
			gameObject.SetActive(active);
		}

		/// <summary>
		/// Searches in this order: ancestors, then each ancestor's subtree, then the whole scene.
		/// The search runs only while no controller is cached.
		/// </summary>
		public TimelineController GetTimelineController()
		{
			if (controllerObject == null)
			{
				// Find in parent hierarchies
				Transform parent = thisTransform.parent;
				// First pass checks each ancestor itself, nearest first.
				while (parent && controllerObject == null)
				{
					controllerObject = parent.GetComponent<TimelineController>();
					parent = parent.parent;
				}
				// Find in children
				parent = thisTransform.parent;
				// Second pass uses GetComponentInChildren on each ancestor, so a controller in a
				// sibling branch is also found.
				while (parent && controllerObject == null)
				{
					controllerObject = parent.GetComponentInChildren<TimelineController>();
					parent = parent.parent;
				}
				// Find in scene
				if (controllerObject == null)
				{
					// Last resort: any TimelineController in the scene.
					controllerObject = FindObjectOfType(typeof(TimelineController)) as TimelineController;
				}
				// A controller lying below this thread's own GameObject is rejected. For example,
				// if thread T has a child C that holds the controller, C's parent is T and the
				// reference is cleared.
				if (controllerObject)
				{
					// Check that controllerobject isn't within our caller object
					Transform controller = controllerObject.transform.parent;
					while (controller && controllerObject)
					{

						if (controller.gameObject == gameObject)
						{
							controllerObject = null;
						}
						controller = controller.parent;
					}
				}

				// A new search may produce a different controller, so the cached animation is
				// dropped and fetched again later.
				threadAnimation = null;
			}

			return controllerObject;
		}

		/// <summary>
		/// Resolves the animation only when nothing is cached; returns null while no controller can
		/// be found.
		/// </summary>
		public TimelineThreadAnimation GetThreadAnimation()
		{
			if (threadAnimation == null)
			{
				TimelineController timelineController = GetTimelineController();
				if (timelineController != null)
				{
					// Make sure the threadID is correct
					int tmpThreadID = ThreadID;
					// The ID is validated on a copy and written to the field rather than to
					// ThreadID, which skips the setter's second lookup and validation.
					timelineController.ValidateThreadID(ref tmpThreadID, this);
					if (ThreadID != tmpThreadID)
					{
						threadID = tmpThreadID;
					}
					threadAnimation = timelineController.GetThreadAnimation(ThreadID);
				}
			}
			return threadAnimation;
		}
		
		/// <summary>
		/// Returns true only when the thread lies inside its window and was animated. It returns
		/// false when the GameObject is gone, no animation exists, the thread callback vetoes the
		/// change, or the time is outside the window.
		/// </summary>
		public bool Animate(float time, bool isSeeking)
		{
			GameObject gameObject = this.gameObject;
			// Unity's overloaded bool test is false for a destroyed object.
			if (!gameObject)
			{
				return false;
			}

			TimelineThreadAnimation threadAnim = GetThreadAnimation();
			if (threadAnim == null)
			{
				return false;
			}

			// Check "active" state
			bool wasActiveInHierarchy = isActiveInHierarchy;
			// The window is half-open and isHidden forces the thread off. With start 2 and end 5,
			// times 2 and 4.99 are active but 5 is not.
			bool newActive = !threadAnim.isHidden && time >= threadAnim.startTime && time < threadAnim.endTime;
			if (newActive != isLocalActive)
			{
				// Call Custom Thread callback
				if (controllerObject && controllerObject.ThreadCallback != null)
				{
					TimelineThreadCallbackData.CallbackTypes callbackType = newActive ? TimelineThreadCallbackData.CallbackTypes.ThreadActive : TimelineThreadCallbackData.CallbackTypes.ThreadNonActive;
					TimelineThreadCallbackData callbackData = new TimelineThreadCallbackData(this.controllerObject, threadAnim, callbackType);
					// A false result cancels the toggle and the rest of the call; isLocalActive is
					// left unchanged, so the change is attempted again on the next call.
					if (!controllerObject.ThreadCallback(callbackData))
					{
						return false;
					}
				}

				// Activate or deactivate thread
				gameObject.SetActive(newActive);
				isLocalActive = newActive;
				// The transform reference is cached again after toggling, before the curves write
				// to it.
				thisTransform = transform;
			}

			// Upon deactivate or activate, call objectReference scripts
			bool newIsActiveInHierarchy = newActive && gameObject.activeInHierarchy;
			if (newIsActiveInHierarchy != wasActiveInHierarchy)
			{
				// Component flags are rebuilt here, which also refills them after OnDisable or
				// Awake cleared them.
				BuildHasComponentsList();
				if ((hasComponents & HasComponentTypes.HasObjectReference) != 0)
				{
					TimelineObjectReference objectReferenceComponent = this.timelineObjectReference as TimelineObjectReference;
					if (objectReferenceComponent)
					{
						if (newActive)
						{
							objectReferenceComponent.OnEnableReference();
						}
						else
						{
							objectReferenceComponent.OnDisableReference();
						}
					}
				}
				isActiveInHierarchy = newIsActiveInHierarchy;
			}
			// Inactive threads stop here, and no curves are evaluated.
			if (!newActive)
			{
				return false;
			}

			// With inherited time, local time is timeline time minus start: time 7.5 with start 5
			// gives 2.5. The parent time modifier is fetched lazily from the controller.
			if (inheritMethod == InheritMethods.UseInheritedTime)
			{
				if (parentTimeModifier == null && controllerObject)
				{
					parentTimeModifier = controllerObject.GetTimeModifierComponent();
				}
				float objTime = time - threadAnim.startTime;
				SetLocalTime(objTime);
			}
			// Time comes from the base TimeModifier, so it is used even when the time is not
			// inherited.
			float objectTime = Time;

			AnimateThread(threadAnim, objectTime);

			// Components are synced only if at least one flag is set.
			if (hasComponents != 0)
			{
				AnimateThreadComponents(objectTime, isSeeking);
			}

			return true;
		}

		/// <summary>
		/// Builds the evaluated curve array for every property of the animation, not just one, and
		/// reuses equal curves so identical data shares one AnimationCurve.
		/// </summary>
		internal void BuildThreadCurveArray(TimelineThreadAnimation threadAnim)
		{
			int animationPropertiesLength = threadAnim.animationProperties.Length;
			for (int i = 0; i < animationPropertiesLength; i++)
			{
				TimelineAnimationProperty curveSet = threadAnim.animationProperties[i];
				if (curveSet.curves == null)
				{
					continue;
				}
				int curvesLength = curveSet.curves.Length;
				AnimationCurve[] curveArray = new AnimationCurve[curvesLength];

				AnimationCurve lastAnimCurveObj = null;
				int animcurvesValidKeys = 0;
				int lastAnimcurvesLocalHashCode = 0;
				for (int j = 0; j < curvesLength; j++)
				{
					TimelineAnimationCurve animCurveObj = curveSet.curves[j];
					AnimationCurve animCurve = animCurveObj.curve;
					int curveLength = animCurve.length;

					// The curve object's hash code identifies equal curves; a hash of 0 skips all
					// sharing.
					int animcurvesLocalHashCode = animCurveObj.GetHashCode();

					// Array caching
					if (animcurvesLocalHashCode != 0)
					{
						// Curves with up to 8 keys are only matched against the previous curve in
						// the same set; longer ones go through the static dictionary.
						if (curveLength <= 8)
						{
							if (animcurvesLocalHashCode == lastAnimcurvesLocalHashCode)
							{
								animCurve = lastAnimCurveObj;
								// The shared curve is written back to the source entry so later
								// builds reuse it.
								curveSet.curves[j].curve = animCurve;
							}
						}
						else
						{
							// Always store the first animation curve into the dictionary. 
							// When the hashCode is not in the dictionary, update it with the new animation curve. 
							// When the hashCode is in the dictionary, just update the animation curve pointer to the same as dictionary.
							if (animcurvesLocalHashCode != lastAnimcurvesLocalHashCode &&
								!animationCurveDictionary.TryGetValue(animcurvesLocalHashCode, out lastAnimCurveObj))
							{
								animationCurveDictionary.Add(animcurvesLocalHashCode, animCurve);
							}
							else
							{
								animCurve = lastAnimCurveObj;
								// The source entry now points at the shared instance.
								curveSet.curves[j].curve = animCurve;
							}
						}
					}

					curveArray[j] = animCurve;

					// Caching
					lastAnimcurvesLocalHashCode = animcurvesLocalHashCode;
					// Carried forward so the next curve in the set can match this one.
					lastAnimCurveObj = animCurve;

					// Determine if this animcurve has valid keys
					animcurvesValidKeys |= curveLength > 0 ? 1 << (j & 0x1F) : 0;
				}

				curveSet.animcurves = curveArray;
				// Bit j is set when curve j has any keys, and j is masked to 0–31. Key counts 3,
				// 0, 5 give 0b101 = 5; AnimateThread tests these bits before evaluating each
				// component.
				curveSet.animcurvesValidKeys = animcurvesValidKeys;
			}
		}

		/// <summary>
		/// Returns the next dotted segment from startIndex and moves startIndex past the dot;
		/// splitIndex equals the length on the last segment. For "transform.position", the first
		/// call returns "transform" with split 9 and start 10, and the second returns "position"
		/// with split 18 and start 19.
		/// </summary>
		private string SplitPropertyPath(string propertyPath, int propertyPathLength, ref int startIndex, ref int splitIndex)
		{
			splitIndex = propertyPath.IndexOf('.', startIndex);
			if (startIndex > 0 || splitIndex >= 0)
			{
				if (splitIndex < 0)
				{
					splitIndex = propertyPathLength;
				}
				string propertyName = propertyPath.Substring(startIndex, splitIndex - startIndex);
				startIndex = splitIndex + 1;
				return propertyName;
			}

			// Use entire string as-is
			splitIndex = propertyPathLength;
			startIndex = splitIndex + 1;
			return propertyPath;
		}

		/// <summary>
		/// For each property, changes collects the EvaluateCurve results, and the target is written
		/// back only when one of them is nonzero.
		/// </summary>
		internal void AnimateThread(TimelineThreadAnimation threadAnim, float time)
		{
			int animationPropertiesLength = threadAnim.animationProperties.Length;
			for (int i = 0; i < animationPropertiesLength; i++)
			{
				TimelineAnimationProperty curveSet = threadAnim.animationProperties[i];
				AnimationCurve[] animcurves = curveSet.animcurves;
				if (animcurves == null || animcurves.Length == 0)
				{
					// Builds the arrays on first use; this rebuilds every property, and a set that
					// is still empty is skipped.
					BuildThreadCurveArray(threadAnim);
					animcurves = curveSet.animcurves;
					if (animcurves == null || animcurves.Length == 0)
					{
						continue;
					}
				}

				int animcurvesValidKeys = curveSet.animcurvesValidKeys;
				int changes = 0;

				switch (curveSet.RefectedType)
				{
					case TimelineAnimationProperty.RefectedTypes.LocalPosition:
						{
							Vector3 p = this.thisTransform.localPosition;
							if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref p.x);
							if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref p.y);
							if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref p.z);
							if (changes != 0)
							{
								this.thisTransform.localPosition = p;
							}
						}
						break;
					case TimelineAnimationProperty.RefectedTypes.LocalEulerAngles:
						{
							Vector3 eulerAngles = this.thisTransform.localEulerAngles;
							if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref eulerAngles.x);
							if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref eulerAngles.y);
							if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref eulerAngles.z);
							if (changes != 0)
							{
								this.thisTransform.localEulerAngles = eulerAngles;
							}
						}
						break;
					case TimelineAnimationProperty.RefectedTypes.LocalScale:
						{
							Vector3 s = this.thisTransform.localScale;
							if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref s.x);
							if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref s.y);
							if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref s.z);
							if (changes != 0)
							{
								this.thisTransform.localScale = s;
							}
						}
						break;
					case TimelineAnimationProperty.RefectedTypes.LocalRotation:
						{
							// Rotation starts from identity rather than the current rotation, so
							// components without keys take identity values (0,0,0,1).
							Quaternion q = Quaternion.identity;
							if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref q.x);
							if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref q.y);
							if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref q.z);
							if ((animcurvesValidKeys & 8) != 0) changes |= curveSet.EvaluateCurve(3, time, ref q.w);
							if (changes != 0)
							{
								this.thisTransform.localRotation = q;
							}
						}
						break;
					case TimelineAnimationProperty.RefectedTypes.ParticleSystem_EmissionRate:
						{
							ParticleSystem pe = this.GetComponent<ParticleSystem>();
							if (pe && ((animcurvesValidKeys & 1) != 0))
							{
								// Reads the ParticleSystem on this object and assigns the rate
								// only when it has changed.
								float emissionRate = curveSet.EvaluateCurve(0, time);
								// Only assign the emissionRate when different
								if (emissionRate != pe.emissionRate)
								{
									pe.emissionRate = emissionRate;
								}
							}
						}
						break;
					case TimelineAnimationProperty.RefectedTypes.Reflected:
						// valueTier is the target object and propertyTier is its FieldInfo or
						// PropertyInfo; both are resolved once by GenCurveSetProperties and then
						// cached.
						object tier = curveSet.valueTier;
						object property = curveSet.propertyTier;
						if (property == null || tier == null)
						{
							if (!GenCurveSetProperties(curveSet))
							{
								continue;
							}
							tier = curveSet.valueTier;
							property = curveSet.propertyTier;
						}
						// The number of curves selects the value shape; if propertyType does not
						// match, nothing is written.
						switch (animcurves.Length)
						{
							case 1:
								if ((animcurvesValidKeys & 1) != 0)
								{
									float value = curveSet.EvaluateCurve(0, time);

									if (curveSet.propertyType == typeof(float))
									{
										if (curveSet.propertyField)
										{
											((FieldInfo)property).SetValue(tier, value);
										}
										else
										{
											DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { value });
										}
									}
									else if (curveSet.propertyType == typeof(bool))
									{
										// A bool target is true when the curve value is above 0.
										bool newValue = value > 0;
										if (curveSet.propertyField)
										{
											((FieldInfo)property).SetValue(tier, newValue);
										}
										else
										{
											DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { newValue });
										}
									}
								}
								break;
							case 2:
								if (curveSet.propertyType == typeof(Vector2))
								{
									// Vectors read the current value first, so components without
									// keys keep it.
									Vector2 v = curveSet.propertyField ?
										(Vector2)((FieldInfo)property).GetValue(tier) :
										(Vector2)DelegateSupport.FastInvoke(curveSet.methodGet, tier, null);
									if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref v.x);
									if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref v.y);

									if (changes != 0)
									{
										if (curveSet.propertyField)
										{
											((FieldInfo)property).SetValue(tier, v);
										}
										else
										{
											DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { v });
										}
									}
								}
								break;
							case 3:
								if (curveSet.propertyType == typeof(Vector3))
								{
									Vector3 v = curveSet.propertyField ?
										(Vector3)((FieldInfo)property).GetValue(tier) :
										(Vector3)DelegateSupport.FastInvoke(curveSet.methodGet, tier, null);
									if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref v.x);
									if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref v.y);
									if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref v.z);

									if (changes != 0)
									{
										if (curveSet.propertyField)
										{
											((FieldInfo)property).SetValue(tier, v);
										}
										else
										{
											DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { v });
										}
									}
								}
								break;
							case 4:
								if (curveSet.propertyType == typeof(Quaternion))
								{
									// Quaternions start from identity, like LocalRotation above.
									Quaternion v = Quaternion.identity;

									if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref v.x);
									if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref v.y);
									if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref v.z);
									if ((animcurvesValidKeys & 8) != 0) changes |= curveSet.EvaluateCurve(3, time, ref v.w);

									if (changes != 0)
									{
										if (curveSet.propertyField)
										{
											((FieldInfo)property).SetValue(tier, v);
										}
										else
										{
											DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { v });
										}
									}
								}
								else
								{
									// Four curves on a non-Quaternion member are handled only as
									// Vector4 or Color, starting from the current value.
									object v = curveSet.propertyField ?
										((FieldInfo)property).GetValue(tier) :
										(object)DelegateSupport.FastInvoke(curveSet.methodGet, tier, null);
									if (curveSet.propertyType == typeof(Vector4))
									{
										Vector4 r = (Vector4)v;
										if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref r.x);
										if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref r.y);
										if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref r.z);
										if ((animcurvesValidKeys & 8) != 0) changes |= curveSet.EvaluateCurve(3, time, ref r.w);
										if (changes != 0)
										{
											if (curveSet.propertyField)
											{
												((FieldInfo)property).SetValue(tier, r);
											}
											else
											{
												DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { r });
											}
										}
									}
									else if (curveSet.propertyType == typeof(Color))
									{
										Color r = (Color)v;
										if ((animcurvesValidKeys & 1) != 0) changes |= curveSet.EvaluateCurve(0, time, ref r.r);
										if ((animcurvesValidKeys & 2) != 0) changes |= curveSet.EvaluateCurve(1, time, ref r.g);
										if ((animcurvesValidKeys & 4) != 0) changes |= curveSet.EvaluateCurve(2, time, ref r.b);
										if ((animcurvesValidKeys & 8) != 0) changes |= curveSet.EvaluateCurve(3, time, ref r.a);
										if (changes != 0)
										{
											if (curveSet.propertyField)
											{
												((FieldInfo)property).SetValue(tier, r);
											}
											else
											{
												DelegateSupport.FastInvoke(curveSet.methodSet, tier, new object[] { r });
											}
										}
									}
								}
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Resolves propertyName to a member and caches its accessors on curveSet. Returns false
		/// for an empty path, a missing segment, a null intermediate value, or a property lacking a
		/// getter or setter.
		/// </summary>
		bool GenCurveSetProperties(TimelineAnimationProperty curveSet)
		{
			string propertyPath = curveSet.propertyName;
			int propertyPathLength = propertyPath.Length;
			if (propertyPathLength == 0)
			{
				return false;
			}

			int startIndex = 0;
			int splitIndex = 0;
			// The root is the GameObject; a leading '.' makes it this component. A set
			// propertyObject replaces either root but keeps the skipped dot.
			object tier = this.gameObject;

			// Treat '.' at start of propertyPopth as we're instead extracting a property the script
			if (propertyPath[0] == '.') {
				tier = this;
				startIndex = 1;
			}

			if (curveSet.propertyObject)
			{
				tier = curveSet.propertyObject;
			}
			bool notFoundProperty = false;
			Type propertyType = tier.GetType();
			while (startIndex < propertyPathLength)
			{
				// Get next extracted string from property path
				string propertyName = SplitPropertyPath(propertyPath, propertyPathLength, ref startIndex, ref splitIndex);

				// Create property reference
				var propInfo = propertyType.GetProperty(propertyName,
						System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
				// Public instance properties are tried first, then fields, including non-public
				// ones.
				if (propInfo != null)
				{
					// Intermediate segments step into the value, and later lookups use the
					// member's declared type.
					if (splitIndex != propertyPathLength)
					{
						tier = propInfo.GetValue(tier, null);
						if (tier == null)
						{
							notFoundProperty = true;
							break;
						}
						propertyType = propInfo.PropertyType;
					}
					else
					{
						// Use methodGet and methodSet for property
						var methodGet = propInfo.GetGetMethod();
						var methodSet = propInfo.GetSetMethod();
						// Both accessors are required because the vector cases read the value
						// before writing it.
						if (methodGet == null || methodSet == null)
						{
							notFoundProperty = true;
						}
						else
						{
							curveSet.methodGet = methodGet;
							curveSet.methodSet = methodSet;
							curveSet.propertyField = false;
							curveSet.propertyTier = propInfo;
							curveSet.valueTier = tier;
							curveSet.propertyType = propInfo.PropertyType;
						}
					}
				}
				else
				{
					// Create field reference
					var fieldInfo = propertyType.GetField(propertyName,
						BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
					if (fieldInfo != null)
					{
						if (splitIndex != propertyPathLength)
						{
							tier = fieldInfo.GetValue(tier);
							if (tier == null)
							{
								notFoundProperty = true;
								break;
							}
							propertyType = fieldInfo.FieldType;
						}
						else
						{
							// Use fieldInfo for field
							curveSet.propertyField = true;
							curveSet.propertyTier = fieldInfo;
							curveSet.valueTier = tier;
							curveSet.propertyType = fieldInfo.FieldType;
						}
					}
					else
					{
						// A missing member makes the result false.
						notFoundProperty = true;
					}
				}
			}

			return !notFoundProperty;
		}
		
		/// <summary>
		/// Uses flags from the last BuildHasComponentsList and syncs each component present to this
		/// thread's time.
		/// </summary>
		void AnimateThreadComponents(float objectTime, bool isSeeking)
		{
			GameObject gameObject = this.gameObject;

			TimeModifier tm = this;
			// Update particle system
			if ((this.hasComponents & HasComponentTypes.HasParticleSystem) != 0)
			{
				ParticleSystem particleSystem = gameObject.GetComponent<ParticleSystem>();
				// Particles are driven only in play mode and not while seeking.
				if (particleSystem && Application.isPlaying && !isSeeking)
				{
					// A stopped system starts at objectTime; otherwise it is resynced when drift
					// exceeds 0.25 s. Particle time 3.0 against object time 3.3 is reset.
					if (particleSystem.isStopped)
					{
						particleSystem.time = objectTime;
						particleSystem.Play();
					}
					else if (Math.Abs(particleSystem.time - objectTime) > 0.25f)
					{
						particleSystem.time = objectTime;
					}

					// Speed is this thread's delta over the frame delta: 0.008 per 0.016 frame
					// gives 0.5; it is 0 when the frame delta is 0.
					particleSystem.playbackSpeed = UnityEngine.Time.deltaTime != 0 ? Math.Abs(tm.DeltaTime / UnityEngine.Time.deltaTime) : 0;
				}
			}
			// Update audio
			if ((this.hasComponents & HasComponentTypes.HasAudioSource) != 0)
			{
				AudioSource audio = gameObject.GetComponent<AudioSource>();
				if (audio)
				{
					// Audio is repositioned when stopped or drifted over 0.25 s. The upper bound
					// passed is one sixtieth of a second before the clip's end, and while seeking
					// the position is set but playback does not resume.
					if (!audio.isPlaying || Math.Abs(audio.time - objectTime) > 0.25f)
					{
						audio.Stop();
						float limitTime = Math.Limit(objectTime, 0, audio.clip.length - 1 / 60f);
						audio.time = limitTime;
						if (!isSeeking)
						{
							audio.Play();
						}
					}
				}
			}
			// Update Animator
			if ((this.hasComponents & HasComponentTypes.HasAnimator) != 0)
			{
				Animator anim = gameObject.GetComponent<Animator>();
				// Animator speed follows the thread only under inherited time, using the same
				// ratio as the particles.
				if (anim && tm.inheritMethod == InheritMethods.UseInheritedTime)
				{
					anim.speed = UnityEngine.Time.deltaTime != 0 ? Math.Abs(tm.DeltaTime / UnityEngine.Time.deltaTime) : 0;
				}
			}
			// Update object reference (or Timeline controller)
			if ((this.hasComponents & HasComponentTypes.HasObjectReference) != 0)
			{
				TimelineObjectReference objRef = this.timelineObjectReference as TimelineObjectReference;
				if (objRef)
				{
					// A controller on the referenced instance receives this thread's Time.
					GameObject objInstance = objRef.ObjectInstance;
					if (objInstance && tm.inheritMethod == InheritMethods.UseInheritedTime)
					{
						TimelineController objTimelineController = objInstance.GetComponent<TimelineController>();
						if (objTimelineController != null)
						{
							objTimelineController.Time = Time;
						}
					}
				}
			}
		}

		/// <summary>
		/// Stops media and clears the cached state, so the next Animate sees a change and rebuilds
		/// the component flags.
		/// </summary>
		void OnDisable()
		{
			Stop();
			// When disabled may not know the activeInHierarchy state until a TimelineController all the thread again
			isActiveInHierarchy = false;
			isLocalActive = false;
			this.hasComponents = 0;
		}

		public void Stop()
		{
			GameObject gameObject = this.gameObject;

			// Stop particle system
			ParticleSystem particleSystem = gameObject.GetComponent<ParticleSystem>();
			if (particleSystem)
			{
				particleSystem.Stop();
			}
			// Stop audio
			AudioSource audio = gameObject.GetComponent<AudioSource>();
			if (audio)
			{
				audio.Stop();
			}
			// Stop animator
			Animator anim = gameObject.GetComponent<Animator>();
			if (anim)
			{
				// Plays state hash 0 on layer 0 from normalized time 0.
				anim.Play(0, 0, 0);
			}
		}

		/// <summary>
		/// Clears the cached state after base setup, so the first Animate treats the thread as
		/// newly shown.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			this.hasComponents = 0;
			this.isActiveInHierarchy = false;
			this.isLocalActive = false;
		}

		/// <summary>
		/// References are cleared before base teardown.
		/// </summary>
		protected override void OnDestroy()
		{
			this.controllerObject = null;
			this.eventObject = null;
			this.timelineObjectReference = null;
			this.threadAnimation = null;
			base.OnDestroy();
		}

		/// <summary>
		/// Clears all flags and then sets one for each component found, plus HasObjectReference
		/// when a reference is assigned.
		/// </summary>
		void BuildHasComponentsList()
		{
			this.hasComponents = 0;
			GameObject gameObject = this.gameObject;
			if (gameObject.GetComponent(typeof(ParticleSystem)))
			{
				this.hasComponents |= HasComponentTypes.HasParticleSystem;
			}
			if (gameObject.GetComponent(typeof(AudioSource)))
			{
				this.hasComponents |= HasComponentTypes.HasAudioSource;
			}
			if (gameObject.GetComponent(typeof(Animator)))
			{
				this.hasComponents |= HasComponentTypes.HasAnimator;
			}
			if (this.timelineObjectReference)
			{
				this.hasComponents |= HasComponentTypes.HasObjectReference;
			}
		}
	}
}
