using System.Collections.Generic;

namespace ZALVATIA
{
	// Reuses LinkedListNode<T>s so that the UI layout queues do not allocate per invalidation.
	public static class LinkedListPool<T>
	{
		static readonly Stack<LinkedListNode<T>> pool = new Stack<LinkedListNode<T>>();

		public static LinkedListNode<T> Pop(T value)
		{
			if (pool.Count == 0)
			{
				return new LinkedListNode<T>(value);
			}
			LinkedListNode<T> node = pool.Pop();
			node.Value = value;
			return node;
		}

		// Takes the node out of its list (if any) and keeps it for reuse.
		public static void Push(LinkedListNode<T> node)
		{
			if (node == null)
			{
				return;
			}
			if (node.List != null)
			{
				node.List.Remove(node);
			}
			node.Value = default(T);
			pool.Push(node);
		}
	}
}
