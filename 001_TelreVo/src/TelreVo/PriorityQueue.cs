/*
 * Keeps a priority queue as a sorted dictionary of FIFO buckets. The lowest key comes out first,
 * and equal keys come out in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TelreVo
{
	internal class PriorityQueue<P, V> : IEnumerable
	{
		private SortedDictionary<P, Queue<V>> list = new SortedDictionary<P, Queue<V>>();
		
		public PriorityQueue()
		{
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public void Enqueue(P priority, V value)
		{
			Queue<V> q;
			if (!list.TryGetValue(priority, out q))
			{
				q = new Queue<V>();
				list.Add(priority, q);
			}

			q.Enqueue(value);
		}

		public V Dequeue()
		{
			var pair = First();
			var v = pair.Value.Dequeue();

			// Removing the emptied bucket keeps IsEmpty and First accurate.
			if (pair.Value.Count == 0) // nothing left of the top priority.
				list.Remove(pair.Key);
			
			return v;
		}

		/// <summary>
		/// Scans buckets from lowest key, returning default(V) when nothing matches.
		/// </summary>
		public V Find(System.Predicate<V> match)
		{
			foreach (var pair in list)
			{
				foreach (var element in pair.Value)
				{
					if (match(element))
						return element;
				}
			}

			return default(V);
		}
		
		public bool IsEmpty { get { return 0 == list.Count; } }

		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Sorted enumeration makes the first pair the lowest key. An empty queue throws, so
		/// Dequeue on an empty queue throws too.
		/// </summary>
		public KeyValuePair<P, Queue<V>> First()
		{
			// will throw if there isn't any first element!
			foreach (KeyValuePair<P, Queue<V>> pair in list)
			{
				return pair;
			}
			
			throw new InvalidOperationException();
		}
	}
}
