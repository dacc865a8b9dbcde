/*
 * Growable array that appends into a buffer and counts the used slots: Length is that count and
 * Capacity is the buffer size. Growth adds growBy slots at a time, or enough for a whole range.
 * Clear only resets the count, so old items stay in the buffer. The indexer reaches any slot below
 * Capacity, not just those below Length.
 */
using System;

public class DynamicArray<T>
{
	private T[] buffer;
	private int bufferIndex;

	private int growBy;

	public DynamicArray()
	{
		this.buffer = new T[1024];
		this.bufferIndex = 0;
		this.growBy = 1024;
	}

	public DynamicArray(int capacity, int grow)
	{
		this.buffer = new T[capacity];
		this.bufferIndex = 0;
		this.growBy = grow;
	}

	public DynamicArray(DynamicArray<T> array)
	{
		this.buffer = new T[array.Capacity];
		this.bufferIndex = array.bufferIndex;
		this.growBy = array.growBy;
		
		Array.Copy(array.buffer, this.buffer, this.bufferIndex);
	}

	public int Length
	{
		get { return bufferIndex; }
	}

	public int Capacity
	{
		set
		{
			Array.Resize(ref this.buffer, value);
			
			// Shrinking below Length also cuts Length, so it never points past the buffer.
			if (value < bufferIndex)
			{
				bufferIndex = value;
			}
		}
		get { return buffer.Length; }

	}

	public int GrowBy
    {
		get { return growBy; }
		set { growBy = value; }
    }

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Clear()
	{
		this.bufferIndex = 0;
	}

	public void Add(T item)
	{
		if (bufferIndex >= this.Capacity)
		{
			Array.Resize(ref this.buffer, this.Capacity + this.growBy);
		}

		this.buffer[this.bufferIndex++] = item;
	}

	public void AddRange(DynamicArray<T> items)
	{
		int count = items.Length;
		// For example, with Capacity 1024, Length 1000 and 100 items, 1100 >= 1024, so the buffer
		// grows to 1024 + max(100, 1024) = 2048.
		if (bufferIndex + count >= this.Capacity)
		{
			Array.Resize(ref this.buffer, this.Capacity + System.Math.Max(count, this.growBy));
		}

		Array.Copy(items.buffer, 0, this.buffer, this.bufferIndex, count);
		this.bufferIndex += count;
	}

	public void AddRange(T[] items)
	{
		int count = items.Length;
		if (bufferIndex + count >= this.Capacity)
		{
			Array.Resize(ref this.buffer, this.Capacity + System.Math.Max(count, this.growBy));
		}

		Array.Copy(items, 0, this.buffer, this.bufferIndex, count);
		this.bufferIndex += count;
	}

	public T[] AsArray()
	{
		// Returns the live buffer, not a copy, including the unused slots past Length.
		return buffer;
	}
}
