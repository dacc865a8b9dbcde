using System;
using System.Collections.Generic;

// The game's extension methods on .NET lists and arrays.
public static class CollectionExtensionMethods
{
	public static int FindIndex<T>(this IList<T> list, int startIndex, Predicate<T> match)
	{
		for (int i = startIndex; i < list.Count; i++)
		{
			if (match(list[i]))
			{
				return i;
			}
		}
		return -1;
	}

	// Adds item unless the list already holds it; returns whether it was added.
	public static bool AddUnique<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
		{
			return false;
		}
		list.Add(item);
		return true;
	}

	// Removes and returns the element at index (the first one by default).
	public static T Pop<T>(this List<T> list, int index = 0)
	{
		T item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static T GetRandom<T>(this IList<T> list)
	{
		return list[ZALVATIA.Rand.RandomInt(0, list.Count - 1)];
	}

	public static T PopRandom<T>(this List<T> list)
	{
		return Pop(list, ZALVATIA.Rand.RandomInt(0, list.Count - 1));
	}
}
