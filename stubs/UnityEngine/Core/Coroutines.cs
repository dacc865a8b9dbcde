// Stand-in for Unity's coroutine scheduler: steps each running coroutine when what it yielded is satisfied.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum Phase
		{
			FixedUpdate,
			Update,
			EndOfFrame
		}

		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			s_Running.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine coroutine in s_Running.ToArray())
			{
				if (coroutine.m_Owner == (object)owner && match(coroutine))
				{
					coroutine.m_Done = true;
					s_Running.Remove(coroutine);
				}
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine coroutine in s_Running)
			{
				coroutine.m_Done = true;
			}
			s_Running.Clear();
		}

		static void Step(Coroutine coroutine)
		{
			if (coroutine.m_Done)
			{
				return;
			}
			object current;
			try
			{
				if (!coroutine.m_Routine.MoveNext())
				{
					Finish(coroutine);
					return;
				}
				current = coroutine.m_Routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e, coroutine.m_Owner);
				Finish(coroutine);
				return;
			}
			if (!coroutine.m_Done)
			{
				Wait(coroutine, current);
			}
		}

		static void Wait(Coroutine coroutine, object current)
		{
			coroutine.m_Wait = Coroutine.WaitKind.NextFrame;
			coroutine.m_WaitFrame = EngineLoop.s_InFrame ? Time.s_FrameCount : Time.s_FrameCount - 1;
			coroutine.m_WaitOn = current;
			if (current is WaitForSeconds)
			{
				coroutine.m_Wait = Coroutine.WaitKind.Seconds;
				coroutine.m_WaitUntil = Time.s_Time + ((WaitForSeconds)current).m_Seconds;
			}
			else if (current is WaitForFixedUpdate)
			{
				coroutine.m_Wait = Coroutine.WaitKind.FixedUpdate;
			}
			else if (current is WaitForEndOfFrame)
			{
				coroutine.m_Wait = Coroutine.WaitKind.EndOfFrame;
			}
			else if (current is AsyncOperation)
			{
				coroutine.m_Wait = Coroutine.WaitKind.Async;
			}
			else if (current is CustomYieldInstruction)
			{
				coroutine.m_Wait = Coroutine.WaitKind.Custom;
			}
			else if (current is Coroutine || current is IEnumerator)
			{
				Coroutine child = current as Coroutine ?? Start(coroutine.m_Owner, (IEnumerator)current, null);
				if (child != null && !child.m_Done)
				{
					coroutine.m_Wait = Coroutine.WaitKind.Nested;
					coroutine.m_WaitOn = child;
					child.m_Waiters.Add(coroutine);
				}
			}
		}

		static void Finish(Coroutine coroutine)
		{
			coroutine.m_Done = true;
			s_Running.Remove(coroutine);
			foreach (Coroutine waiter in coroutine.m_Waiters.ToArray())
			{
				if (!waiter.m_Done && waiter.m_Wait == Coroutine.WaitKind.Nested && waiter.m_WaitOn == coroutine)
				{
					Step(waiter);
				}
			}
		}

		static bool Ready(Coroutine coroutine, Phase phase)
		{
			switch (coroutine.m_Wait)
			{
				case Coroutine.WaitKind.FixedUpdate:
					return phase == Phase.FixedUpdate;
				case Coroutine.WaitKind.EndOfFrame:
					return phase == Phase.EndOfFrame;
			}
			if (phase != Phase.Update)
			{
				return false;
			}
			switch (coroutine.m_Wait)
			{
				case Coroutine.WaitKind.NextFrame:
					return Time.s_FrameCount > coroutine.m_WaitFrame;
				case Coroutine.WaitKind.Seconds:
					return Time.s_Time >= coroutine.m_WaitUntil;
				case Coroutine.WaitKind.Async:
					return ((AsyncOperation)coroutine.m_WaitOn).isDone;
				case Coroutine.WaitKind.Nested:
					return ((Coroutine)coroutine.m_WaitOn).m_Done;
				case Coroutine.WaitKind.Custom:
					try
					{
						return !((CustomYieldInstruction)coroutine.m_WaitOn).keepWaiting;
					}
					catch (Exception e)
					{
						Debug.LogException(e, coroutine.m_Owner);
						return true;
					}
			}
			return false;
		}

		internal static void Run(Phase phase)
		{
			foreach (Coroutine coroutine in s_Running.ToArray())
			{
				if (!coroutine.m_Done && Ready(coroutine, phase))
				{
					Step(coroutine);
				}
			}
		}
	}
}
