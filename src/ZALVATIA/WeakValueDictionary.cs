using System;
using System.Collections.Generic;

namespace ZALVATIA
{
	// A dictionary whose values are held weakly: an entry reads as missing once its value has been collected.
	public sealed class WeakValueDictionary<TKey, TValue> where TValue : class
	{
		readonly Dictionary<TKey, WeakReference> entries = new Dictionary<TKey, WeakReference>();

		public void Add(TKey key, TValue value)
		{
			entries[key] = new WeakReference(value);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			value = null;
			WeakReference reference;
			if (!entries.TryGetValue(key, out reference))
			{
				return false;
			}
			value = reference.Target as TValue;
			if (value == null)
			{
				entries.Remove(key);
				return false;
			}
			return true;
		}
	}
}
