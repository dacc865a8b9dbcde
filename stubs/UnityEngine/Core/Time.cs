// Stand-in for Unity's UnityEngine.Time: game time advanced by EngineLoop in fixed 1/60 s frames, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 1f / 60f;
		internal const float DefaultFixedDeltaTime = 0.02f;

		internal static double s_Time;
		internal static double s_UnscaledTime;
		internal static double s_FixedTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;

		public static float time
		{
			get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? fixedDeltaTime : FrameStep * timeScale; }
		}

		public static float fixedDeltaTime { get; set; } = DefaultFixedDeltaTime;

		public static float timeScale { get; set; } = 1f;

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_UnscaledTime; }
		}

		internal static void Advance()
		{
			s_FrameCount++;
			s_Time += FrameStep * timeScale;
			s_UnscaledTime += FrameStep;
		}

		internal static void Reset()
		{
			s_Time = 0;
			s_UnscaledTime = 0;
			s_FixedTime = 0;
			s_FrameCount = 0;
			s_InFixedStep = false;
			fixedDeltaTime = DefaultFixedDeltaTime;
			timeScale = 1f;
		}
	}
}
