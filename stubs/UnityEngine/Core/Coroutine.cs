// Stand-in for Unity's UnityEngine.Coroutine: a running coroutine; yielding it waits until it finishes.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal enum WaitKind
		{
			NextFrame,
			Seconds,
			FixedUpdate,
			EndOfFrame,
			Nested,
			Custom,
			Async
		}

		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_MethodName;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
		internal bool m_Done;
		internal WaitKind m_Wait;
		internal int m_WaitFrame;
		internal double m_WaitUntil;
		internal object m_WaitOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
		}
	}
}
