using System;
using System.Collections;
using System.Collections.Generic;
 
/// <summary>
/// A so-called "Shuffle-bag" implementation.  When you Add(), the item
/// is added into the bag "count" number of times.  When you call
/// Next() to retrieve an item from the back, they are returned in
/// a random order, but a balanced order (i.e. if you add 3 copies of
/// an item, and then call Next() 3 times you will get all 3 items back).
///
/// Internally, this is simply a List (that grows as needed) and
/// a random number generator.
///
/// Usage:
///  ShuffleBag<Widget> bag = new ShuffleBag<Widget>();
///  bag.Add( new Widget("Foo"), 1 );
///  bag.Add( new Widget("Bar"), 3 );
///  bag.Add( new Widget("Baz"), 5 );
///
///  Console.WriteLine("Widget retrieved from bag: " + bag.Next() +
///		" (" + bag.Count + " left in bag)");
/// </summary>
public class ShuffleBag<T> : IEnumerable<T>
{
	private List<T> _items;
	private int _index = 0;
	private Random _rand;
 
	public ShuffleBag()
	{
		_rand = new Random();
		_items = new List<T>();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return this.GetEnumerator();
	}

	public int Count
	{
		get { return _items.Count; }
	}

	public void Add(T item, uint count = 1)
	{
		for (uint i=0; i<count; i++)
			_items.Add(item);
		// Adding starts a new round, so items already drawn become drawable again.
		_index = _items.Count - 1;
	}
 
	public T NextItem()
	{
		// reset when reached "end"
		if (_index < 1)
		{
			_index = _items.Count - 1;
			// Slot 0 is the last undrawn item here; on an empty bag this index throws.
			return _items[0];
		}
		
		// Picks from 0.._index inclusive and swaps the pick to _index, so drawn items gather at
		// the tail. With 3 items it draws from 3, then 2, then returns slot 0.
		int currentIndex = _rand.Next(_index+1);
		T currentItem = _items[currentIndex];

		// Swap
		_items[currentIndex] = _items[_index];
		_items[_index] = currentItem;
		_index--;

		return currentItem;
	}
 
	public void Reset()
	{ 
		_index = _items.Count - 1;
	}

	public void Clear()
	{
		_items.Clear ();
		_index = 0;
	}
 
	#region IEnumerable<T> Members

	/// <summary>
	/// Enumerating draws Count items through NextItem, so it advances the same shuffle state.
	/// </summary>
	public IEnumerator<T> GetEnumerator()
	{
		int i = 0;
		int len = _items.Count;
		while (i < len)
		{
			yield return this.NextItem();
			i++;
		}
	}
	#endregion
}
