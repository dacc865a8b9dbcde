// Stand-in for the Unity player's main loop: RunFrame runs one frame of scripts, coroutines, destroys and time; Reset clears the scene for tests.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<Tuple<string, AsyncOperation>> s_PendingAdditive = new List<Tuple<string, AsyncOperation>>();
		static bool s_QuitSent;
		internal static bool s_InFrame;

		public static bool QuitRequested { get; set; }

		public static void SetDataPath(string root)
		{
			Application.SetDataRoot(root);
			PlayerPrefs.Unload();
		}

		public static void RunFrame()
		{
			s_InFrame = true;
			try
			{
				RunFrameSteps();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		static void RunFrameSteps()
		{
			SceneRegistry.Prune();
			RunPendingStarts();
			while (Time.s_FixedTime <= Time.s_Time + 1e-9)
			{
				Time.s_InFixedStep = true;
				try
				{
					CallOnRunning("FixedUpdate");
					Coroutines.Run(Coroutines.Phase.FixedUpdate);
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
				Time.s_FixedTime += Time.fixedDeltaTime;
				RunPendingStarts();
			}
			CallOnRunning("Update");
			Invoker.Run();
			Coroutines.Run(Coroutines.Phase.Update);
			CallOnRunning("LateUpdate");
			Coroutines.Run(Coroutines.Phase.EndOfFrame);
			if (QuitRequested && !s_QuitSent)
			{
				s_QuitSent = true;
				CallOnAll("OnApplicationQuit");
			}
			SceneRegistry.ProcessDestroyQueue();
			LoadPendingLevels();
			Time.Advance();
		}

		public static void Reset()
		{
			SceneRegistry.Clear();
			Coroutines.Clear();
			Invoker.Clear();
			Resources.Clear();
			s_PendingAdditive.Clear();
			Application.loadedLevelName = string.Empty;
			QuitRequested = false;
			s_QuitSent = false;
			Time.Reset();
			Input.Reset();
		}

		static void RunPendingStarts()
		{
			while (SceneRegistry.PendingStart.Count > 0)
			{
				MonoBehaviour[] pending = SceneRegistry.PendingStart.ToArray();
				SceneRegistry.PendingStart.Clear();
				foreach (MonoBehaviour script in pending)
				{
					script.m_StartPending = false;
					if (script.m_Destroyed || script.m_Started || !script.m_EnableCalled)
					{
						continue;
					}
					script.m_Started = true;
					IEnumerator routine = Messages.Call(script, "Start") as IEnumerator;
					if (routine != null)
					{
						Coroutines.Start(script, routine, "Start");
					}
				}
			}
		}

		static void CallOnRunning(string message)
		{
			foreach (MonoBehaviour script in SceneRegistry.Behaviours.ToArray())
			{
				if (!script.m_Destroyed && script.m_Started && script.m_EnableCalled && Messages.Has(script, message))
				{
					Messages.Call(script, message);
				}
			}
		}

		static void CallOnAll(string message)
		{
			foreach (MonoBehaviour script in SceneRegistry.Behaviours.ToArray())
			{
				if (!script.m_Destroyed && script.m_GameObject.activeInHierarchy)
				{
					Messages.Call(script, message);
				}
			}
		}

		static void LoadPendingLevels()
		{
			foreach (Tuple<string, AsyncOperation> additive in s_PendingAdditive.ToArray())
			{
				s_PendingAdditive.Remove(additive);
				new GameObject(additive.Item1);
				additive.Item2.SetDone();
			}
		}
	}
}
