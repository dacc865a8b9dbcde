/*
 * Holds the data types for a Unity timeline system: a named time-range record, callback payloads,
 * and the serializable animation data. The callback payloads carry the controller and the thread
 * animation, plus a kind or event value. The serializable data nests as TimelineThreadAnimation,
 * then TimelineAnimationProperty, then TimelineAnimationCurve, then Unity's AnimationCurve, and
 * each DeepClone walks down that chain to rebind component references to a target thread.
 * Evaluation reads the non-serialized animcurves array, not the serialized curves, so animcurves
 * must be filled before EvaluateCurve is called; DeepClone does not copy it. Keyframe searches go
 * the same way, with the thread level seeding a sentinel time that each property can tighten.
 */
namespace ZALVATIA {
    using System;
    using System.Reflection;
    using UnityEngine;
    
    /// <summary>
    /// Plain record of a named time window with its range object, end action and flags; it has no
    /// behaviour of its own.
    /// </summary>
    public sealed class TimelineRangeEntry {
        
        public string identifier;
        
        public float startTime;
        
        public float endTime;
        
        public TimelineRange timelineRange;
        
        public TimelineRange.EndAction endAction;
        
        public TimelineRange.RangeFlags rangeFlags;
    }

    /// <summary>
    /// Shared base of every callback payload, holding the controller and the thread animation that
    /// raised the callback.
    /// </summary>
    public class TimelineCallbackData {
        
        private TimelineController timelineCtrl;
        
        private TimelineThreadAnimation threadAnimation;
        
        public TimelineCallbackData(TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation) {
            this.timelineCtrl = timelineCtrl;
            this.threadAnimation = threadAnimation;
        }
        
        public TimelineController TimelineController {
            get {
                return this.timelineCtrl;
            }
        }
        
        public TimelineThreadAnimation TimelineThreadAnimation {
            get {
                return this.threadAnimation;
            }
        }
        
        /// <summary>
        /// Reached through threadAnimation, so reading this throws NullReferenceException if the
        /// payload was built with a null thread animation.
        /// </summary>
        public TimelineThread TimelineThread {
            get {
                return this.threadAnimation.threadComponent;
            }
        }
    }
    
    public sealed class TimelineThreadCallbackData : TimelineCallbackData {
        
        private TimelineThreadCallbackData.CallbackTypes callbackType;
        
        public TimelineThreadCallbackData(
                TimelineController timelineCtrl,
                TimelineThreadAnimation threadAnimation,
                TimelineThreadCallbackData.CallbackTypes callbackType) : 
                base(timelineCtrl, threadAnimation) {
            this.callbackType = callbackType;
        }
        
        public TimelineThreadCallbackData.CallbackTypes CallbackType {
            get {
                return this.callbackType;
            }
        }

        /// <summary>
        /// ThreadActive and ThreadNonActive share values 0 and 1 with OnEnable and OnDisable, so a
        /// switch cannot list both names of a pair as separate case labels.
        /// </summary>
        public enum CallbackTypes : int {
            
            OnEnable = 0,
            
            OnDisable = 1,
            ThreadActive = OnEnable,
            ThreadNonActive = OnDisable,
        }
    }
    
    public sealed class TimelineEventCallbackData : TimelineCallbackData {
        
        private TimelineEvent.EventTypes eventType;
        
        public TimelineEventCallbackData(
                TimelineController timelineCtrl,
                TimelineThreadAnimation threadAnimation,
                TimelineEvent.EventTypes eventType) : 
                base(timelineCtrl, threadAnimation) {
            this.eventType = eventType;
        }
        
        public TimelineEvent.EventTypes EventType {
            get {
                return this.eventType;
            }
        }
        
        /// <summary>
        /// Goes through the base TimelineThread property, so it carries the same non-null thread
        /// animation requirement.
        /// </summary>
        public TimelineEvent TimelineEvent {
            get {
                return base.TimelineThread.eventObject;
            }
        }

        /// <summary>
        /// Results a handler can pick; as the underlying int starts at 0, default(ReturnType) is
        /// Continue.
        /// </summary>
        public enum ReturnType : int {
            
            Continue = 0,
            
            Pause = 1,
            
            TimeModified = 2,
            
            Restart = 3,
        }
    }
    
    public sealed class TimelineJumpCallbackData : TimelineCallbackData {
        
        private TimelineJump timelineJump;
        
        public TimelineJumpCallbackData(
                TimelineController timelineCtrl,
                TimelineThreadAnimation threadAnimation,
                TimelineJump timelineJump) : 
                base(timelineCtrl, threadAnimation) {
            this.timelineJump = timelineJump;
        }
        
        public TimelineJump TimelineJump {
            get {
                return this.timelineJump;
            }
        }

        /// <summary>
        /// Default is value 0, so an unset or default result means Default rather than any explicit
        /// choice.
        /// </summary>
        public enum ReturnType : int {
            
            Default = 0,
            
            ProcessJump = 1,
            
            IgnoreJump = 2,
            
            Pause = 3,
        }
    }
    
    public sealed class TimelineRangeCallbackData : TimelineCallbackData {
        
        private TimelineRangeCallbackData.CallbackTypes callbackType;
        
        /// <summary>
        /// attrCtrl is the thread animation; it is passed straight to the base constructor.
        /// </summary>
        public TimelineRangeCallbackData(
                TimelineController timelineCtrl,
                TimelineThreadAnimation attrCtrl,
                TimelineRangeCallbackData.CallbackTypes callbackType) : 
                base(timelineCtrl, attrCtrl) {
            this.callbackType = callbackType;
        }
        
        public TimelineRangeCallbackData.CallbackTypes CallbackType {
            get {
                return this.callbackType;
            }
        }

        public enum CallbackTypes : int {
            
            OnUpdate = 0,
            
            OnComplete = 1,
        }
    }
    
    /// <summary>
    /// Wraps an AnimationCurve with a hash of its keyframes; the hash field is serialized, so a
    /// computed value survives saving.
    /// </summary>
    [Serializable]
    public sealed class TimelineAnimationCurve {
        
        [SerializeField]
        public AnimationCurve curve;
        
        [SerializeField]
        private int hashcode;
        
        /// <summary>
        /// A stored 0 means not yet computed, and GenerateHashCode both computes and stores it. The
        /// cache is not refreshed when the curve's keys change, so call GenerateHashCode again
        /// after editing the curve.
        /// </summary>
        public override int GetHashCode() {
            if (this.hashcode == 0) {
                return this.GenerateHashCode();
            }
            return this.hashcode;
        }
        
        /// <summary>
        /// Builds a new curve from the source's key array and copies both wrap modes; a null source
        /// yields null.
        /// </summary>
        public static AnimationCurve CloneAnimationCurve(AnimationCurve curveToClone) {
            if ((curveToClone == null)) {
                return null;
            }
            AnimationCurve newCurve = new AnimationCurve(curveToClone.keys);
            if ((newCurve == null)) {
                return null;
            }
            newCurve.preWrapMode = curveToClone.preWrapMode;
            newCurve.postWrapMode = curveToClone.postWrapMode;
            return newCurve;
        }
        
        /// <summary>
        /// The hash is regenerated from the copied curve; if this.curve is null, that step reads
        /// length on null and throws.
        /// </summary>
        public TimelineAnimationCurve DeepClone() {
            TimelineAnimationCurve result = new TimelineAnimationCurve();
            result.curve = TimelineAnimationCurve.CloneAnimationCurve(this.curve);
            result.GenerateHashCode();
            return result;
        }
        
        /// <summary>
        /// Lays the keys out as slot 0 holding the key count, then five ints per key: in tangent,
        /// out tangent, value and time hashes, and tangent mode. With 2 keys the array has 11
        /// slots: 1 to 5 for key 0 and 6 to 10 for key 1. The array is then folded into one value
        /// by Helper.GenerateHash.
        /// </summary>
        public static int GenerateHashCode(AnimationCurve curve) {
            var valCounter = 0;
            int arrayLength = curve.length;
            int[] hashValues = new int[arrayLength * 5 + 1];
            hashValues[0] = arrayLength;
            for (int i = 0; i < arrayLength; i ++) {
                Keyframe key = curve[i];
                hashValues[1 + valCounter] = key.inTangent.GetHashCode();
                hashValues[2 + valCounter] = key.outTangent.GetHashCode();
                hashValues[3 + valCounter] = key.value.GetHashCode();
                hashValues[4 + valCounter] = key.time.GetHashCode();
                hashValues[5 + valCounter] = (int)key.tangentMode;
                valCounter += 5;
            }
            int hashcode = Helper.GenerateHash<int>(hashValues);
            return hashcode;
        }
        
        public int GenerateHashCode() {
            this.hashcode = TimelineAnimationCurve.GenerateHashCode(this.curve);
            return this.hashcode;
        }
    }
    
    /// <summary>
    /// One animated property, named by propertyName on propertyObject, with one curve per animated
    /// channel. The serialized fields define it, and the NonSerialized fields are runtime caches
    /// that DeepClone does not carry over, apart from propertyType.
    /// </summary>
    [Serializable]
    public sealed class TimelineAnimationProperty {
        
        /// <summary>
        /// A single instance is shared by all properties. EvaluateEaseValue sets its ease type and
        /// then calculates in two steps, so those calls must not run at the same time on different
        /// threads.
        /// </summary>
        private static EaseValue staticEaseValueObject = new EaseValue();
        
        [SerializeField]
        public string propertyName;
        
        [SerializeField]
        public Component propertyObject;

        [SerializeField]
        public TimelineAnimationCurve[] curves;
        
        [SerializeField]
        public TimelineAnimationProperty.CurveTypes curveType;
        
        /// <summary>
        /// Read as an EasingFunctions.EaseType when curveType is EasingFunction.
        /// </summary>
        [SerializeField]
        public int curvePropertyValue;
        
        [NonSerialized]
        public AnimationCurve[] animcurves;
        
        [NonSerialized]
        public int animcurvesValidKeys;
        
        [NonSerialized]
        public System.Object valueTier;
        
        [NonSerialized]
        public System.Object propertyTier;
        
        [NonSerialized]
        public bool propertyField;
        
        [NonSerialized]
        public Type propertyType;
        
        [NonSerialized]
        public MethodInfo methodGet;
        
        [NonSerialized]
        public MethodInfo methodSet;
        
        /// <summary>
        /// Private and lacking SerializeField, so Unity does not serialize it; after loading it
        /// starts as Unassigned and is detected lazily.
        /// </summary>
        private TimelineAnimationProperty.RefectedTypes reflectedType;

        /// <summary>
        /// The first read runs DetectRefectedType and caches the result. A later change to
        /// propertyName or propertyObject is not picked up unless DetectRefectedType is called
        /// again.
        /// </summary>
        public TimelineAnimationProperty.RefectedTypes RefectedType {
            get {
                if ((this.reflectedType == TimelineAnimationProperty.RefectedTypes.Unassigned)) {
                    this.DetectRefectedType();
                }
                return this.reflectedType;
            }
        }
        
        /// <summary>
        /// propertyObject is rebound to the target thread's component of the same exact type, which
        /// is null if that GameObject has none. The Unity bool test also treats a destroyed
        /// component as absent. reflectedType is left Unassigned, so the clone detects it again.
        /// </summary>
        public TimelineAnimationProperty DeepClone(TimelineThread threadComponent) {
            TimelineAnimationProperty result;
            result = new TimelineAnimationProperty();
            result.propertyType = this.propertyType;
            result.propertyName = this.propertyName;
            if ((this.propertyObject)) {
                result.propertyObject = threadComponent.GetComponent(this.propertyObject.GetType());
            }
            result.curveType = this.curveType;
            result.curvePropertyValue = this.curvePropertyValue;
            result.curves = new TimelineAnimationCurve[this.curves.Length];
            for (int i = 0; i < this.curves.Length; i ++) {
                result.curves[i] = this.curves[i].DeepClone();
            }
            return result;
        }
        
        /// <summary>
        /// Maps known Transform and ParticleSystem properties to fast-path kinds, and anything else
        /// becomes Reflected. With a component set, the match requires an exact type (no
        /// subclasses) and a case-sensitive name with a leading dot, such as ".localScale". Without
        /// one, the name is lowercased and matched as "type.member", so "Transform.LocalScale"
        /// gives LocalScale; a null name in that branch throws on ToLower.
        /// </summary>
        public void DetectRefectedType() {
            TimelineAnimationProperty.RefectedTypes result = TimelineAnimationProperty.RefectedTypes.Reflected;
            // lets try to guess whether this property is esoteric, native Timeline object or reflected
            if ((this.propertyObject != null)) {
                if ((this.propertyObject.GetType() == typeof(Transform))) {
                    switch (this.propertyName) {
                        case ".localPosition":
                            result = TimelineAnimationProperty.RefectedTypes.LocalPosition;
                            break;
                        case ".localEulerAngles":
                            result = TimelineAnimationProperty.RefectedTypes.LocalEulerAngles;
                            break;
                        case ".localScale":
                            result = TimelineAnimationProperty.RefectedTypes.LocalScale;
                            break;
                        case ".localRotation":
                            result = TimelineAnimationProperty.RefectedTypes.LocalRotation;
                            break;
                    }
                }
                else if ((this.propertyObject.GetType() == typeof(ParticleSystem))) {
                    switch (this.propertyName) {
                        case ".emissionRate":
                            result = TimelineAnimationProperty.RefectedTypes.ParticleSystem_EmissionRate;
                            break;
                    }
                }
            }
            else {
                string lowerPropName = this.propertyName.ToLower();
                switch (lowerPropName) {
                    case "transform.localposition":
                        result = TimelineAnimationProperty.RefectedTypes.LocalPosition;
                        break;
                    case "transform.localeulerangles":
                        result = TimelineAnimationProperty.RefectedTypes.LocalEulerAngles;
                        break;
                    case "transform.localscale":
                        result = TimelineAnimationProperty.RefectedTypes.LocalScale;
                        break;
                    case "transform.localrotation":
                        result = TimelineAnimationProperty.RefectedTypes.LocalRotation;
                        break;
                    case "particlesystem.emissionrate":
                        result = TimelineAnimationProperty.RefectedTypes.ParticleSystem_EmissionRate;
                        break;
                }
            }
            this.reflectedType = result;
        }
        
        /// <summary>
        /// Raises nearestKeyFrame to the latest key strictly before time, over all curves, and
        /// returns true only if it raised it. The break relies on AnimationCurve keeping keys
        /// sorted by time. Example: keys at 0, 1 and 2, time 1.5, starting value -1e9: the result
        /// is 1 and true.
        /// </summary>
        public bool FindPrevKeyframe(float time, ref float nearestKeyFrame) {
            bool result = false;
            for (int j = 0; j < this.curves.Length; j ++) {
                for (int i = 0; i < this.curves[j].curve.length; i ++) {
                    Keyframe key = this.curves[j].curve[i];
                    if ((key.time >= time)) {
                        break;
                    }
                    if ((key.time > nearestKeyFrame)) {
                        nearestKeyFrame = key.time;
                        result = true;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Lowers nearestKeyFrame to the earliest key strictly after time. Each curve stops at its
        /// first such key, because later keys in the sorted curve can only be larger. Example: keys
        /// at 0, 1 and 2, time 1, starting value 1e9: the result is 2 and true.
        /// </summary>
        public bool FindNextKeyframe(float time, ref float nearestKeyFrame) {
            bool result = false;
            for (int j = 0; j < this.curves.Length; j ++) {
                for (int i = 0; i < this.curves[j].curve.length; i ++) {
                    Keyframe key = this.curves[j].curve[i];
                    if ((key.time <= time)) {
                        continue;
                    }
                    if ((key.time < nearestKeyFrame)) {
                        nearestKeyFrame = key.time;
                        result = true;
                    }
                    break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Writes the new value and returns 1 when it differs from refValue by exact float
        /// comparison, or 0 when it does not, so callers can add up how many channels changed.
        /// animcurves must already be filled, and index must lie within it.
        /// </summary>
        public int EvaluateCurve(int index, float time, ref float refValue) {
            float val;
            if ((this.curveType == TimelineAnimationProperty.CurveTypes.AnimCurve)) {
                val = this.animcurves[index].Evaluate(time);
            }
            else {
                val = this.EvaluateEaseValue(index, time);
            }
            if ((refValue != val)) {
                refValue = val;
                return 1;
            }
            return 0;
        }
        
        public float EvaluateCurve(int index, float time) {
            if ((this.curveType == TimelineAnimationProperty.CurveTypes.AnimCurve)) {
                return this.animcurves[index].Evaluate(time);
            }
            return this.EvaluateEaseValue(index, time);
        }
        
        /// <summary>
        /// Uses only the first two keyframes, so the curve needs at least two. The start is key 0's
        /// value, the change is the end value minus the start, and the duration is key 1's time
        /// itself, so the ease runs from local time 0. Example: keys (0, 10) and (2, 20) give start
        /// 10, change 10 and duration 2.
        /// </summary>
        private float EvaluateEaseValue(int index, float time) {
            TimelineAnimationProperty.staticEaseValueObject.SetType(((EasingFunctions.EaseType)(this.curvePropertyValue)));
            AnimationCurve curve = this.animcurves[index];
            Keyframe key1 = curve[0];
            Keyframe key2 = curve[1];
            float valStart = key1.value;
            float valEnd = key2.value;
            float valDuration = key2.time;
            return TimelineAnimationProperty.staticEaseValueObject.Calculate(time, valStart, (valEnd - valStart), valDuration);
        }

        public enum CurveTypes : int {
            
            AnimCurve = 0,
            
            EasingFunction = 1,
        }

        public enum RefectedTypes : int {
            
            Unassigned = 0,
            
            Reflected = 1,
            
            LocalPosition = 2,
            
            LocalRotation = 3,
            
            LocalEulerAngles = 4,
            
            LocalScale = 5,
            
            ParticleSystem_EmissionRate = 6,
        }
    }
    
    /// <summary>
    /// Animation for one thread over a local time window, with endTime defaulting to 30; each entry
    /// of animationProperties animates one property.
    /// </summary>
    [Serializable]
    public sealed class TimelineThreadAnimation {
        
        public TimelineThread threadComponent;
        
        public int threadID;
        
        public float startTime;
        
        public float endTime = 30;
        
        public bool isHidden;
        
        public TimelineAnimationProperty[] animationProperties;
        
        /// <summary>
        /// Every cloned property is rebound to the same target thread component that the clone is
        /// attached to.
        /// </summary>
        public TimelineThreadAnimation DeepClone(TimelineThread threadComponent) {
            TimelineThreadAnimation result = new TimelineThreadAnimation();
            result.threadComponent = threadComponent;
            result.threadID = this.threadID;
            result.startTime = this.startTime;
            result.endTime = this.endTime;
            result.isHidden = this.isHidden;
            result.animationProperties = new TimelineAnimationProperty[this.animationProperties.Length];
            for (int i = 0; i < this.animationProperties.Length; i ++) {
                result.animationProperties[i] = this.animationProperties[i].DeepClone(threadComponent);
            }
            return result;
        }
        
        /// <summary>
        /// Seeds -1e9 so any real key is later, and each property can only raise it. The
        /// non-short-circuit | makes every property run even after one succeeds; with || the later
        /// properties would be skipped and a closer key missed. localTime changes only on success.
        /// </summary>
        public bool FindPrevKeyframe(ref float localTime) {
            float nearestFrameTime = -1e+09f;
            bool result = false;
            for (int i = 0; i < this.animationProperties.Length; i ++) {
                result = (result 
                            | this.animationProperties[i].FindPrevKeyframe(localTime, ref nearestFrameTime));
            }
            if (result) {
                localTime = nearestFrameTime;
            }
            return result;
        }
        
        /// <summary>
        /// Mirror of FindPrevKeyframe: it seeds 1e9 and each property can only lower it, with |
        /// again making every property take part in the search.
        /// </summary>
        public bool FindNextKeyframe(ref float localTime) {
            float nearestFrameTime = 1e+09f;
            bool result = false;
            for (int i = 0; i < this.animationProperties.Length; i ++) {
                result = (result 
                            | this.animationProperties[i].FindNextKeyframe(localTime, ref nearestFrameTime));
            }
            if (result) {
                localTime = nearestFrameTime;
            }
            return result;
        }
    }
}
