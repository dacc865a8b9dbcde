// Stand-in for Unity's Invoke/InvokeRepeating timers: calls a script's method by name after scaled game time.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Invoker
	{
		sealed class Entry
		{
			public MonoBehaviour Owner;
			public string MethodName;
			public double Time;
			public float RepeatRate;
			public bool Cancelled;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string methodName, float delay, float repeatRate)
		{
			s_Entries.Add(new Entry { Owner = owner, MethodName = methodName, Time = UnityEngine.Time.s_Time + delay, RepeatRate = repeatRate });
		}

		internal static void Cancel(MonoBehaviour owner, string methodName)
		{
			foreach (Entry entry in s_Entries)
			{
				if (entry.Owner == (object)owner && (methodName == null || entry.MethodName == methodName))
				{
					entry.Cancelled = true;
				}
			}
			s_Entries.RemoveAll(e => e.Cancelled);
		}

		internal static void Clear()
		{
			s_Entries.Clear();
		}

		internal static void Run()
		{
			foreach (Entry entry in s_Entries.ToArray())
			{
				if (entry.Cancelled || entry.Time > UnityEngine.Time.s_Time)
				{
					continue;
				}
				if (entry.RepeatRate > 0f)
				{
					entry.Time += entry.RepeatRate;
				}
				else
				{
					entry.Cancelled = true;
				}
				if (entry.Owner.m_Destroyed)
				{
					entry.Cancelled = true;
					continue;
				}
				MethodInfo method = Messages.FindParameterless(entry.Owner.GetType(), entry.MethodName);
				if (method == null)
				{
					Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.MethodName + " couldn't be called.");
					entry.Cancelled = true;
					continue;
				}
				Messages.Invoke(entry.Owner, method, null);
			}
			s_Entries.RemoveAll(e => e.Cancelled);
		}
	}
}
