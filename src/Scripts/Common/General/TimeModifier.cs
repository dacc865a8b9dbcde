using System;
using UnityEngine;

// A local clock on a GameObject: advances with its parent clock (or the TimeManager's) scaled by TimeScale,
// can be set, frozen (Managed) and clamped/looped between clampStartTime and clampEndTime.
public class TimeModifier : MonoBehaviour
{
	public enum ClampModes
	{
		None,
		Clamp,
		Loop,
		PingPong,
	}

	public enum InheritMethods
	{
		UseInheritedTime,	// advance with the parent TimeModifier
		Local,				// advance with the TimeManager clock
		Managed,			// do not advance: only SetLocalTime moves it
	}

	public enum UpdateMethods
	{
		Update,		// time advanced since the last frame
		SetLocal,	// time was set directly (SetLocalTime)
	}

	public InheritMethods inheritMethod = InheritMethods.UseInheritedTime;
	public UpdateMethods updateMethod = UpdateMethods.Update;
	public ClampModes clampMode = ClampModes.None;
	public float clampStartTime;
	public float clampEndTime;
	public float startDelay;
	public float timeScale = 1f;

	[NonSerialized] public TimeModifier parentTimeModifier;
	[NonSerialized] public Transform thisTransform;

	float localTime;
	float frameStartLocalTime;
	int refreshedFrame = -1;

	public InheritMethods InheritMethod
	{
		get { return inheritMethod; }
		set { inheritMethod = value; }
	}

	public ClampModes ClampMode
	{
		get { return clampMode; }
		set { clampMode = value; }
	}

	public float TimeScale
	{
		get { return timeScale; }
		set { timeScale = value; }
	}

	// Unclamped local time.
	public float LocalTime
	{
		get
		{
			Refresh();
			return localTime;
		}
	}

	// Local time after the clamp mode is applied.
	public float Time
	{
		get
		{
			int increments;
			return Decode(out increments);
		}
	}

	// How many times the clamp range has been wrapped (Loop/PingPong).
	public int Increments
	{
		get
		{
			int increments;
			Decode(out increments);
			return increments;
		}
	}

	// How far the local time moved this frame.
	public float DeltaTime
	{
		get
		{
			Refresh();
			return localTime - frameStartLocalTime;
		}
	}

	public virtual void Awake()
	{
		thisTransform = transform;
	}

	protected virtual void OnDestroy()
	{
		parentTimeModifier = null;
		thisTransform = null;
	}

	public void SetLocalTime(float time)
	{
		Refresh();
		localTime = time;
		updateMethod = UpdateMethods.SetLocal;
	}

	public static float DecodeTime(float startTime, float endTime, ClampModes clampMode, float time, out int increments)
	{
		increments = 0;
		if (clampMode == ClampModes.None)
		{
			return time;
		}

		float length = endTime - startTime;
		if (length <= 0f)
		{
			return startTime;
		}

		switch (clampMode)
		{
			case ClampModes.Clamp:
				return startTime + Mathf.Clamp(time, 0f, length);

			case ClampModes.Loop:
				increments = Mathf.FloorToInt(time / length);
				return startTime + (time - increments * length);

			default:
				increments = Mathf.FloorToInt(time / length);
				float offset = time - increments * length;
				return ((increments & 1) == 1) ? endTime - offset : startTime + offset;
		}
	}

	float Decode(out int increments)
	{
		Refresh();
		return DecodeTime(clampStartTime, clampEndTime, clampMode, localTime, out increments);
	}

	TimeModifier ParentTimeModifier()
	{
		if (parentTimeModifier != null)
		{
			return parentTimeModifier;
		}
		Transform parent = transform.parent;
		while (parent != null)
		{
			TimeModifier found = parent.GetComponent<TimeModifier>();
			if (found != null)
			{
				return found;
			}
			parent = parent.parent;
		}
		return TimeManager.RootTimeModifier();
	}

	// Advances the clock once per engine frame, on first use in that frame.
	void Refresh()
	{
		int frame = UnityEngine.Time.frameCount;
		if (refreshedFrame == frame)
		{
			return;
		}
		refreshedFrame = frame;
		frameStartLocalTime = localTime;

		float delta;
		switch (inheritMethod)
		{
			case InheritMethods.Managed:
				return;

			case InheritMethods.Local:
				delta = TimeManager.DeltaTime;
				break;

			default:
				TimeModifier parent = ParentTimeModifier();
				delta = (parent == null || parent == this) ? TimeManager.DeltaTime : parent.DeltaTime;
				break;
		}
		delta *= timeScale;

		if (startDelay > 0f)
		{
			startDelay = Mathf.Max(0f, startDelay - delta);
			return;
		}
		localTime += delta;
	}
}
