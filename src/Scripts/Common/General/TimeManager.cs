/*
 * Singleton that copies Unity's game time, delta time and frame count into static fields each
 * frame and reports zero time outside play mode. It also keeps a separate real-time delta that
 * leaves out time spent with the application paused, and lazily attaches a local TimeModifier to
 * itself.
 */
using UnityEngine;

using ZALVATIA;

[ExecuteInEditMode]
public sealed class TimeManager : MonoSingletonAuto<TimeManager>
{
	static float baseTime;
	static float baseDeltaTime;

	static float realTimePreviousTime;
	static float realtimeDeltaTime;
	static int frameCount;
	static bool pausedState = false;

	public static float Time
	{
		get { return Application.isPlaying ? baseTime : 0f; }
	}

	public static float DeltaTime
	{
		get { return Application.isPlaying ? baseDeltaTime : 0f; }
	}

	public static float RealtimeDeltaTime
	{
		get
		{
			return Application.isPlaying ? realtimeDeltaTime : 0f;
		}
	}

	public static int FrameCount
	{
		get { return frameCount; }
	}

	static TimeModifier rootTimeModifer = null;

	public static TimeModifier RootTimeModifier()
	{
		// Unity's null check also catches a destroyed component, which is then added again;
		// OnCreate and Start may both call this.
		if(rootTimeModifer == null)
		{
			rootTimeModifer = Helper.GetOrAddComponent<TimeModifier>(TimeManager.Instance);
			rootTimeModifer.InheritMethod = TimeModifier.InheritMethods.Local;
		}
		
		return rootTimeModifer;
	}

	public override void OnCreate()
	{
		RootTimeModifier();
	}

	public void Start()
	{
		RootTimeModifier();

		baseDeltaTime = UnityEngine.Time.deltaTime;
		baseTime = UnityEngine.Time.time;

		realtimeDeltaTime = baseDeltaTime;
		realTimePreviousTime = baseTime - realtimeDeltaTime;
	}

	// Update is called once per frame
	void Update ()
	{
		baseDeltaTime = UnityEngine.Time.deltaTime;
		baseTime = UnityEngine.Time.time;

		// While paused, the real-time delta keeps its last value.
		if(!pausedState)
		{
			float time = UnityEngine.Time.realtimeSinceStartup;
			realtimeDeltaTime = time - realTimePreviousTime;
			realTimePreviousTime = time;
		}
		frameCount = UnityEngine.Time.frameCount;
	}

	void OnApplicationPause(bool paused)
	{
		if(paused != pausedState)
		{
			realtimeDeltaTime = UnityEngine.Time.deltaTime;
			// Backdating by one frame makes the next delta leave out the pause. Example: paused at
			// 10 s and resumed at 70 s with deltaTime 0.016, an update at 70.02 gives 0.036, not
			// about 60.
			realTimePreviousTime = UnityEngine.Time.realtimeSinceStartup - realtimeDeltaTime;

			pausedState = paused;
		}
	}
}
