/*
 * Extension methods that search, reorder, remove, copy and clone the items of lists, sequences and
 * dictionaries; format multi-culture strings; and walk content or child trees depth-first. Many
 * overloads build on each other: removal by item goes through IndexOf, the Clone overloads route
 * to CloneCloneable, CloneItems or CopyTo, SetFrom syncs through AddNotContained, and the
 * format-string ToText splits its argument and hands it to the delegate ToText. The class keeps no
 * mutable state; its one static field is a readonly Type. Methods written with yield return run
 * nothing, argument checks included, until enumeration starts, so a null argument surfaces then
 * rather than at the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Text;

namespace LorsaRa.Common.Collections
{
	/// <summary>
	/// Static, so each public method can be called as an extension on the collection types it
	/// takes; mutating methods change the passed collection in place.
	/// </summary>
	public static class Helper
	{
		#region IList

		/// <summary>
		/// Adds each item through the non-generic IList.Add in enumeration order; neither argument
		/// is checked, so a null list or sequence fails on first use.
		/// </summary>
		public static void AddItems(this IList source, IEnumerable items)
		{
			foreach (var item in items)
				source.Add(item);
		}

		/// <summary>
		/// Swaps mirrored pairs from the middle outwards. For 5 items, i runs 1 then 0, swapping
		/// slots 1 and 3 and then 0 and 4, while the middle slot 2 stays put. Lists of fewer than
		/// two items return untouched.
		/// </summary>
		public static void Reverse<T>(this IList<T> list)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");

			int count = list.Count;
			if (count < 2)
				return;

			for (int i = count / 2 - 1; i >= 0; i--)
				Swap(list, i, count - i - 1);
		}

		/// <summary>
		/// Keeps the first of each group of equal items, removes the later ones, and returns true
		/// if anything was removed; a null comparison falls back to the default one. For [a, b, a],
		/// the scan at i = 0 removes index 2, rescans from index 1, finds nothing more, and leaves
		/// [a, b].
		/// </summary>
		public static bool RemoveDuplicates<T>(this IList<T> list, EqualityComparison<T> equalityComparison, IDictionary<int, int> indexMap)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			bool removed = false;
			if (list.Count < 2)
				return removed;

			bool mapIndexes = indexMap != null;
			for (int i = 0; i < list.Count - 1; i++)
			{
				T item = list[i];
				for (int j = i + 1; j < list.Count; j++)
				{
					if (equalityComparison(item, list[j]))
					{
						list.RemoveAt(j);
						removed = true;
						if (mapIndexes)
						{
							// With a map, the removed index j is recorded as landing on the kept
							// copy at i, and every key from the new Count down to j + 1 is mapped
							// to the key below it.
							indexMap[j] = i;
							for (int k = list.Count; k > j; k--)
								indexMap[k] = k - 1;
						}
						// i-- cancels the loop's i++, so position i is scanned again from i + 1
						// after the removal shifted later items left. break is needed because j no
						// longer indexes the item it matched.
						i--;
						break;
					}
				}
			}
			return removed;
		}

		/// <summary>
		/// Removes an item when it equals its later neighbour, walking from the end, so in each run
		/// the last instance survives: non-circular [a, a, b, b] becomes [a, b]. Circular mode
		/// starts by comparing the last item with the first, so [a, a, b, a] loses the trailing a,
		/// keeps b and the second a, then drops list[0], giving [a, b]. The list itself is not
		/// null-checked.
		/// </summary>
		public static bool RemoveSucceedingDuplicates<T>(this IList<T> list, bool circular = false, EqualityComparison<T> equalityComparison = null)
		{
			if (list.Count == 0)
				return false;
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			int index;
			T previous;
			if (circular)
			{
				previous = list[0];
				index = list.Count - 1;
			}
			else
			{
				previous = list[list.Count - 1];
				index = list.Count - 2;
			}

			bool removed = false;
			// The Count > 1 guard always leaves one item; without it, circular [a, a] would remove
			// index 1 and then index 0, ending empty.
			for (; index >= 0 && list.Count > 1; index--)
			{
				if (equalityComparison(previous, list[index]))
				{
					list.RemoveAt(index);
					removed = true;
				}
				else
					previous = list[index];
			}
			return removed;
		}

		/// <summary>
		/// Walks from the end so that RemoveAt never shifts an item still waiting to be tested;
		/// returns true if condition matched at least once.
		/// </summary>
		public static bool Remove<T>(this IList<T> list, Predicate<T> condition)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			bool removed = false;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (condition(list[i]))
				{
					removed = true;
					list.RemoveAt(i);
				}
			}
			return removed;
		}

		/// <summary>
		/// Non-generic twin of the predicate Remove above, with the same back-to-front walk.
		/// </summary>
		public static bool Remove(this IList list, Predicate<object> condition)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			bool removed = false;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (condition(list[i]))
				{
					removed = true;
					list.RemoveAt(i);
				}
			}
			return removed;
		}

		/// <summary>
		/// Removes only the first item the comparison matches, found through IndexOf; a null
		/// comparison becomes the default one inside IndexOf.
		/// </summary>
		public static bool Remove<T>(this IList<T> list, T item, EqualityComparison<T> equalityComparison)
		{
			int index = IndexOf<T>(list, item, equalityComparison);
			if (index < 0)
				return false;
			list.RemoveAt(index);
			return true;
		}

		/// <summary>
		/// Tries each item in turn, each call removing at most one match, so an item repeated in
		/// items removes that many copies; returns true if any removal happened.
		/// </summary>
		public static bool Remove<T>(this IList<T> list, IEnumerable<T> items, EqualityComparison<T> equalityComparison)
		{
			ValidationHelper.ValidateNonNullArgument(items, "items");

			bool removed = false;
			foreach (var item in items)
				if (Remove<T>(list, item, equalityComparison))
					removed = true;
			return removed;
		}

		/// <summary>
		/// params form that passes the array on as the sequence.
		/// </summary>
		public static bool Remove<T>(this IList<T> list, EqualityComparison<T> equalityComparison, params T[] items)
		{
			return Remove<T>(list, (IEnumerable<T>)items, equalityComparison);
		}

		/// <summary>
		/// Copies and sorts the indices ascending, then removes from the highest down, so each
		/// removal leaves the lower indices pointing at their original items: [a, b, c, d] with {3,
		/// 1} loses d, then b. Each entry causes one removal, repeated entries included.
		/// </summary>
		public static void RemoveAt<T>(this IList<T> list, IEnumerable<int> indices)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(indices, "indices");

			int[] sorted = indices.ToArray();
			Array.Sort(sorted);
			for (int i = sorted.Length - 1; i >= 0; i--)
				list.RemoveAt(sorted[i]);
		}

		/// <summary>
		/// params form forwarding to the sequence overload.
		/// </summary>
		public static void RemoveAt<T>(this IList<T> list, params int[] indices)
		{
			RemoveAt<T>(list, (IEnumerable<int>)indices);
		}

		/// <summary>
		/// Removes the items from startIndex down to index 0, that is, the first startIndex + 1
		/// items; a negative startIndex removes nothing.
		/// </summary>
		public static void RemoveToStart<T>(this IList<T> list, int startIndex)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");

			for (int i = startIndex; i >= 0; i--)
				list.RemoveAt(i);
		}

		/// <summary>
		/// Keeps the first startIndex items and removes the rest, last first; a startIndex at or
		/// beyond Count removes nothing. SetFrom(T) uses it with 1 to trim a list to one item.
		/// </summary>
		public static void RemoveToEnd<T>(this IList<T> list, int startIndex)
		{
			for (int i = list.Count - 1; i >= startIndex; i--)
				list.RemoveAt(i);
		}

		/// <summary>
		/// True when every item equals the first under the comparison. The list must hold at least
		/// two items or ValidateArgument rejects it.
		/// </summary>
		public static bool AreEqual<T>(this IList<T> list, EqualityComparison<T> equalityComparison)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			int count = list.Count;
			ValidationHelper.ValidateArgument(count, 2, ComparisonOperators.GreaterOrEqual, "list.Count");
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			T first = list[0];
			for (int i = 1; i < count; i++)
				if (!equalityComparison(first, list[i]))
					return false;
			return true;
		}

		/// <summary>
		/// Compares counts first, so different lengths give false and two empty lists give true.
		/// With complyWithSequence the items must match position by position; without it each item
		/// of list1 only needs some equal item in list2, so repeat counts are not compared and [a,
		/// a, b] equals [a, b, b]. list1 is not null-checked.
		/// </summary>
		public static bool AreEqual<T>(this IList<T> list1, IList<T> list2, EqualityComparison<T> equalityComparison, bool complyWithSequence = true)
		{
			ValidationHelper.ValidateNonNullArgument(list2, "list2");

			if (list1.Count != list2.Count)
				return false;
			if (list1.Count == 0)
				return true;
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			for (int i = list1.Count - 1; i >= 0; i--)
			{
				if (complyWithSequence)
				{
					if (!equalityComparison(list1[i], list2[i]))
						return false;
				}
				else if (!Contains(list2, list1[i], equalityComparison))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Position-by-position comparison of non-generic lists; unlike the generic overload, the
		/// comparison is required and has no default.
		/// </summary>
		public static bool AreEqual(this IList list1, IList list2, EqualityComparison<object> equalityComparison)
		{
			ValidationHelper.ValidateNonNullArgument(list2, "list2");
			ValidationHelper.ValidateNonNullArgument(equalityComparison, "equalityComparison");

			if (list1.Count != list2.Count)
				return false;
			if (list1.Count == 0)
				return true;

			for (int i = list1.Count - 1; i >= 0; i--)
				if (!equalityComparison(list1[i], list2[i]))
					return false;
			return true;
		}

		/// <summary>
		/// Linear scan from index 0 that returns the first position the comparison accepts, or -1;
		/// item is passed as the comparison's first argument.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, T item, EqualityComparison<T> equalityComparison)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");

			int count = list.Count;
			if (count == 0)
				return -1;
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			for (int i = 0; i < count; i++)
				if (equalityComparison(item, list[i]))
					return i;
			return -1;
		}

		/// <summary>
		/// fromStart chooses between the first and the last match; IndexOfFirst and IndexOfLast
		/// below fix this flag.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, Predicate<T> condition, bool fromStart = true)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			int count = list.Count;
			if (count == 0)
				return -1;

			if (fromStart)
			{
				for (int i = 0; i < count; i++)
					if (condition(list[i]))
						return i;
			}
			else
			{
				for (int i = count - 1; i >= 0; i--)
					if (condition(list[i]))
						return i;
			}
			return -1;
		}

		/// <summary>
		/// Scans from startIndex to the end; startIndex must be non-negative, and one at or past
		/// Count returns -1.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, Predicate<T> condition, int startIndex)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");
			ValidationHelper.ValidateArgument(startIndex, 0, ComparisonOperators.GreaterOrEqual, "startIndex");

			int count = list.Count;
			if (count == 0)
				return -1;

			for (int i = startIndex; i < count; i++)
				if (condition(list[i]))
					return i;
			return -1;
		}

		/// <summary>
		/// Uses each element's own Equals, so every element from startIndex on must be non-null; no
		/// comparison can be supplied.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, T item, int startIndex)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateArgument(startIndex, 0, ComparisonOperators.GreaterOrEqual, "startIndex");

			int count = list.Count;
			for (int i = startIndex; i < count; i++)
				if (list[i].Equals(item))
					return i;
			return -1;
		}

		/// <summary>
		/// Non-generic twin of the first-or-last predicate search.
		/// </summary>
		public static int IndexOf(this IList list, Predicate<object> condition, bool fromStart = true)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			int count = list.Count;
			if (count == 0)
				return -1;

			if (fromStart)
			{
				for (int i = 0; i < count; i++)
					if (condition(list[i]))
						return i;
			}
			else
			{
				for (int i = count - 1; i >= 0; i--)
					if (condition(list[i]))
						return i;
			}
			return -1;
		}

		public static int IndexOfFirst<T>(this IList<T> list, Predicate<T> condition)
		{
			return IndexOf<T>(list, condition, true);
		}

		public static int IndexOfLast<T>(this IList<T> list, Predicate<T> condition)
		{
			return IndexOf<T>(list, condition, false);
		}

		/// <summary>
		/// Lazily yields every matching index in ascending order. The arguments are checked only
		/// when enumeration starts, and the list is read as enumeration proceeds.
		/// </summary>
		public static IEnumerable<int> IndexesOf(this IList list, Predicate<object> condition)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			int count = list.Count;
			if (count == 0)
				yield break;

			for (int i = 0; i < count; i++)
				if (condition(list[i]))
					yield return i;
		}

		/// <summary>
		/// Generic twin, with the same deferred checks.
		/// </summary>
		public static IEnumerable<int> IndexesOf<T>(this IList<T> list, Predicate<T> condition)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			int count = list.Count;
			if (count == 0)
				yield break;

			for (int i = 0; i < count; i++)
				if (condition(list[i]))
					yield return i;
		}

		/// <summary>
		/// Lists implementing IMoveItemList move the item themselves and skip the range checks
		/// here. Otherwise the item is removed and reinserted, and newIndex is its position in the
		/// final list: Move(0, 2) on [a, b, c, d] gives [b, c, a, d]. Both indices must lie in
		/// 0..Count-1.
		/// </summary>
		public static void Move<T>(this IList<T> list, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			if (list is IMoveItemList)
			{
				(list as IMoveItemList).Move(oldIndex, newIndex);
				return;
			}

			int count = list.Count;
			if (oldIndex < 0 || oldIndex >= count)
				throw new ArgumentOutOfRangeException("oldIndex", oldIndex, "Index is invalid.");
			if (newIndex < 0 || newIndex >= count)
				throw new ArgumentOutOfRangeException("newIndex", newIndex, "Index is invalid.");

			T item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		/// <summary>
		/// Non-generic remove-then-insert move, without the IMoveItemList shortcut.
		/// </summary>
		public static void Move(this IList list, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			int count = list.Count;
			if (oldIndex < 0 || oldIndex >= count)
				throw new ArgumentOutOfRangeException("oldIndex", oldIndex, "Index is invalid.");
			if (newIndex < 0 || newIndex >= count)
				throw new ArgumentOutOfRangeException("newIndex", newIndex, "Index is invalid.");

			object item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		/// <summary>
		/// No checks beyond those of the indexer; equal indices leave the list unchanged.
		/// </summary>
		public static void Swap<T>(this IList<T> list, int firstIndex, int secondIndex)
		{
			T item = list[firstIndex];
			list[firstIndex] = list[secondIndex];
			list[secondIndex] = item;
		}

		/// <summary>
		/// Returns the list itself when it is already read-only, otherwise a ReadOnlyCollection
		/// view over it, through which later changes to the list still show.
		/// </summary>
		public static IList<T> AsReadOnly<T>(this IList<T> list)
		{
			if (!IsReadOnly(list))
				return new ReadOnlyCollection<T>(list);
			return list;
		}

		/// <summary>
		/// Arrays report IsReadOnly as true through IList&lt;T&gt; while Array.IsReadOnly is false,
		/// so the array case reads the array's own property and arrays count as writable here.
		/// </summary>
		public static bool IsReadOnly<T>(this IList<T> list)
		{
			if (list is T[])
				return (list as T[]).IsReadOnly;
			return list.IsReadOnly;
		}

		/// <summary>
		/// Sets each slot to createItem(index), last index first; a read-only list raises
		/// ArgumentException.
		/// </summary>
		public static void Fill<T>(this IList<T> list, Func<int, T> createItem)
		{
			if (IsReadOnly(list))
				throw new ArgumentException("List to be transformed cannot be readonly.", "list");

			for (int i = list.Count - 1; i >= 0; i--)
				list[i] = createItem(i);
		}

		public static void Fill<T>(this IList<T> list, T value)
		{
			if (IsReadOnly(list))
				throw new ArgumentException("List to be transformed cannot be readonly.", "list");

			for (int i = list.Count - 1; i >= 0; i--)
				list[i] = value;
		}

		/// <summary>
		/// Replaces each item with the transformer's result for it, from the end; the same
		/// read-only rule applies.
		/// </summary>
		public static void Transform<T>(this IList<T> list, Func<T, T> transformer)
		{
			if (IsReadOnly(list))
				throw new ArgumentException("List to be transformed cannot be readonly.", "list");

			for (int i = list.Count - 1; i >= 0; i--)
				list[i] = transformer(list[i]);
		}

		/// <summary>
		/// Follows the chain of IListView wrappers through their List property and returns
		/// whichever list has the fewest items. On a tie the outer one is kept, because only a
		/// strictly smaller count replaces it.
		/// </summary>
		public static IList<T> Smallest<T>(this IList<T> list)
		{
			IList<T> ret = list;
			while (list is IListView<T>)
			{
				list = (list as IListView<T>).List;
				if (ret.Count > list.Count)
					ret = list;
			}
			return ret;
		}

		/// <summary>
		/// Same walk as Smallest, keeping the list with the most items.
		/// </summary>
		public static IList<T> Greatest<T>(this IList<T> list)
		{
			IList<T> ret = list;
			while (list is IListView<T>)
			{
				list = (list as IListView<T>).List;
				if (ret.Count < list.Count)
					ret = list;
			}
			return ret;
		}

		/// <summary>
		/// For list types known to be cloneable; the copy comes from CloneCloneable and is cast
		/// back to TList.
		/// </summary>
		public static TList Clone<TList, TItem>(this TList list)
			where TList : IList<TItem>, ICloneable
		{
			return (TList)CloneCloneable<TItem>(list);
		}

		/// <summary>
		/// Picks a copy route by the list's shape. Cloneable lists that are not fixed-size use
		/// their own Clone plus CloneCloneable's item check. Fixed-size lists, arrays among them,
		/// become a new array of item clones, wrapped read-only if the source was. Anything else is
		/// copied with cloned items into a new List, again wrapped when the source was read-only.
		/// </summary>
		public static IList<T> Clone<T>(this IList<T> list)
		{
			bool isFixedSize = list is IList && (list as IList).IsFixedSize;
			IList<T> ret;
			if (list is ICloneable && !isFixedSize)
				ret = CloneCloneable(list);
			else if (isFixedSize)
			{
				T[] items = CloneItems(list);
				ret = IsReadOnly(list) ? (IList<T>)Array.AsReadOnly(items) : items;
			}
			else
			{
				var items = new List<T>(list.Count);
				CopyTo(list, items, true);
				ret = IsReadOnly(list) ? (IList<T>)items.AsReadOnly() : items;
			}
			return ret;
		}

		/// <summary>
		/// Copies the container but not the items. A cloneable source uses its Clone, and if that
		/// clone comes back empty the items are copied into it. Fixed-size lists and plain
		/// sequences become arrays, and other lists become a new List&lt;T&gt;.
		/// </summary>
		public static IEnumerable<T> CloneOnlyList<T>(this IEnumerable<T> list)
		{
			IList<T> ret;
			if (list is ICloneable)
			{
				ret = (list as ICloneable).Clone() as IList<T>;
				if (ret.Count == 0)
					CopyTo(list, ret, false);
			}
			else if (list is IList && (list as IList).IsFixedSize)
			{
				T[] items = list.ToArray();
				ret = IsReadOnly(list as IList<T>) ? (IList<T>)Array.AsReadOnly(items) : items;
			}
			else if (list is IList<T>)
			{
				var items = new List<T>();
				CopyTo(list, items, false);
				ret = items;
			}
			else
				ret = list.ToArray();
			return ret;
		}

		/// <summary>
		/// Clones the container, then clones items only when the copy is writable, T is a reference
		/// type, and some slot still holds the same cloneable instance as the source. In that case
		/// every slot is replaced by CloneOrThis of the source item, turning a shallow copy into a
		/// deep one.
		/// </summary>
		private static IList<T> CloneCloneable<T>(this IList<T> list)
		{
			var ret = (list as ICloneable).Clone() as IList<T>;
			bool cloneItems = !IsReadOnly(ret) && !typeof(T).IsValueType;
			if (cloneItems)
			{
				cloneItems = false;
				// The scan from the end stops at the first shared cloneable item found.
				for (int i = ret.Count - 1; i >= 0; i--)
				{
					T item = list[i];
					if (item is ICloneable && (object)item == (object)ret[i])
					{
						cloneItems = true;
						break;
					}
				}
				if (cloneItems)
				{
					for (int i = ret.Count - 1; i >= 0; i--)
						ret[i] = LorsaRa.Common.Helper.CloneOrThis(list[i]);
				}
			}
			return ret;
		}

		/// <summary>
		/// Brings target to the same members as source, casting between the item types with as. A
		/// size gap above collectionResetThreshold (default 50) clears and refills target with
		/// notifications suppressed, then raises one reset: 10 target items against 70 source items
		/// is a gap of 60 and takes that route. Otherwise absent items are removed and missing ones
		/// appended, so the final order need not follow source.
		/// </summary>
		public static void SetFromWithCast<T1, T2>(this NotifyChangeList<T1> target, IList<T2> source, int collectionResetThreshold = 50)
			where T1 : class
			where T2 : class
		{
			if (Math.Abs(target.Count - source.Count) > collectionResetThreshold)
			{
				using (target.SuppressChangeNotifications())
				{
					target.Clear();
					// OfType drops source items that are not T1.
					target.AddRange(source.OfType<T1>());
				}
				target.OnItemsReset();
				return;
			}

			// Removing back to front keeps the indices below i valid.
			for (int i = target.Count - 1; i >= 0; i--)
				if (!source.Contains(target[i] as T2))
					target.RemoveAt(i);
			for (int i = 0; i < source.Count; i++)
				AddNotContained<T1>(target, source[i] as T1);
		}

		/// <summary>
		/// Generic form of SetFromWithCast with the same reset threshold. When both lists hold
		/// exactly one item it assigns in place, and only if the items differ, leaving an equal
		/// item untouched instead of removing and re-adding it.
		/// </summary>
		public static void SetFrom<T>(this NotifyChangeList<T> target, IList<T> source, int collectionResetThreshold = 50)
		{
			ValidationHelper.ValidateNonNullArgument(target, "target");
			ValidationHelper.ValidateNonNullArgument(source, "source");

			if (Math.Abs(target.Count - source.Count) > collectionResetThreshold)
			{
				using (target.SuppressChangeNotifications())
				{
					target.Clear();
					target.AddRange(source);
				}
				target.OnItemsReset();
				return;
			}

			if (target.Count == 1 && source.Count == 1)
			{
				if (!EqualityComparer<T>.Default.Equals(target[0], source[0]))
					target[0] = source[0];
			}
			else
			{
				for (int i = target.Count - 1; i >= 0; i--)
					if (!source.Contains(target[i]))
						target.RemoveAt(i);
				for (int i = 0; i < source.Count; i++)
					AddNotContained<T>(target, source[i]);
			}
		}

		/// <summary>
		/// The same membership sync for any IList, with no reset handling; every change goes
		/// through the list's own RemoveAt and Add.
		/// </summary>
		public static void SetFrom<T>(this IList<T> target, IList<T> source)
		{
			ValidationHelper.ValidateNonNullArgument(target, "target");
			ValidationHelper.ValidateNonNullArgument(source, "source");

			if (target.Count == 1 && source.Count == 1)
			{
				if (!EqualityComparer<T>.Default.Equals(target[0], source[0]))
					target[0] = source[0];
			}
			else
			{
				for (int i = target.Count - 1; i >= 0; i--)
					if (!source.Contains(target[i]))
						target.RemoveAt(i);
				for (int i = 0; i < source.Count; i++)
					AddNotContained<T>(target, source[i]);
			}
		}

		/// <summary>
		/// Trims target to at most one item, then replaces that item if it differs or adds source
		/// to an empty list, so target ends as [source].
		/// </summary>
		public static void SetFrom<T>(this IList<T> target, T source)
		{
			ValidationHelper.ValidateNonNullArgument(target, "target");

			RemoveToEnd(target, 1);
			if (target.Count == 1)
			{
				if (!EqualityComparer<T>.Default.Equals(target[0], source))
					target[0] = source;
			}
			else
				target.Add(source);
		}

		/// <summary>
		/// Each removal is a separate RemoveAt from the end, unlike a single Clear call.
		/// </summary>
		public static void ClearOneByOne<T>(this IList<T> items)
		{
			ValidationHelper.ValidateNonNullArgument(items, "items");

			for (int i = items.Count - 1; i >= 0; i--)
				items.RemoveAt(i);
		}

		/// <summary>
		/// Inclusive range: (3, 5) gives [3, 4, 5] and (3, 2) gives an empty list. A to more than
		/// one below from makes the capacity negative, which the List constructor rejects.
		/// </summary>
		public static List<int> GenerateIndices(int from, int to)
		{
			var ret = new List<int>(to - from + 1);
			for (int i = from; i <= to; i++)
				ret.Add(i);
			return ret;
		}
		#endregion

		#region IEnumerable
		#region Items Management
		#region AddTo/NotContainedOnly
		/// <summary>
		/// Adds item only when no equal one exists under the default equality; returns whether it
		/// was added.
		/// </summary>
		public static bool AddNotContained<T>(this ICollection<T> source, T item)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			return AddNotContained<T>(source, item, null);
		}

		/// <summary>
		/// Considers source as collection i.e. order is irrelevant (set).
		/// </summary>
		public static void AddNotContained<T>(this ICollection<T> source, IEnumerable<T> items)
		{
			// Each item is checked against the collection as it stands, so duplicates inside items
			// are added once.
			if (source == null)
				throw new ArgumentNullException("source");
			if (items == null)
				throw new ArgumentNullException("items");

			foreach (var item in items)
				AddNotContained<T>(source, item);
		}

		/// <summary>
		/// A null comparer makes the LINQ Contains use default equality; the result is true exactly
		/// when the item was added.
		/// </summary>
		public static bool AddNotContained<T>(this ICollection<T> source, T item, IEqualityComparer<T> comparer)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			bool contains = source.Contains(item, comparer);
			if (!contains)
				source.Add(item);
			return !contains;
		}

		/// <summary>
		/// Returns the index of an existing equal item, found with IList.IndexOf, or appends the
		/// item and returns the new last index.
		/// </summary>
		public static int AddNotContainedAndFindIndex<T>(this IList<T> source, T item)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			int index = source.IndexOf(item);
			if (index < 0)
			{
				source.Add(item);
				return source.Count - 1;
			}
			return index;
		}

		/// <summary>
		/// After Add, the appended item sits at Count - 1.
		/// </summary>
		public static int AddAndFindIndex<T>(this IList<T> source, T item)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			source.Add(item);
			return source.Count - 1;
		}

		/// <summary>
		/// Null items are skipped without error.
		/// </summary>
		public static void AddNotNull<T>(this ICollection<T> source, T item)
			where T : class
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (item != null)
				source.Add(item);
		}

		/// <summary>
		/// Toggles membership: removes an equal item if one is present, otherwise adds it.
		/// </summary>
		public static void AddOrRemove<T>(this ICollection<T> source, T item)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (source.Contains(item))
				source.Remove(item);
			else
				source.Add(item);
		}

		/// <summary>
		/// Tries every item even after a success, OR-ing the results, so true means at least one
		/// was removed; each call removes at most one copy.
		/// </summary>
		public static bool Remove<T>(this ICollection<T> source, IEnumerable<T> items)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (items == null)
				throw new ArgumentNullException("items");

			bool ret = false;
			foreach (var item in items)
				ret |= source.Remove(item);
			return ret;
		}
		#endregion
		#endregion
		#endregion

		#region Dictionary
		#region Add
		/// <summary>
		/// Looks key up with keyComparer, or with the dictionary's comparer when none is given,
		/// through the scanning TryGetValue below. A new key gets either a List copy of values or
		/// createList's list with values added; an existing key's list gets values appended in
		/// place. values must be non-empty and key non-null.
		/// </summary>
		public static void AddOrAppend<K, V>(this Dictionary<K, IList<V>> target, K key, IEnumerable<V> values,
			Func<K, IList<V>> createList = null, IEqualityComparer<K> keyComparer = null)
		{
			ValidationHelper.ValidateNonNullArgument(target, "target");
			ValidationHelper.ValidateNonNullOrEmptyArgument(values, "values");
			ValidationHelper.ValidateNonNullArgument(key, "key");

			IList<V> currentValues = null;
			// If keyComparer is null, the dictionary's own comparer is used for the lookup.
			TryGetValue(target, key, out currentValues, keyComparer ?? target.Comparer);
			if (TypeHelper.IsNull(currentValues))
			{
				if (TypeHelper.IsNull(createList))
					currentValues = values.ToList();
				else
				{
					currentValues = createList(key);
					ValidationHelper.ValidateNonNullArgument(currentValues, "items");
					// IEnumerable<V> is not a V, so this binds to the Add extension for
					// ICollection<T> in this class, which appends each value in turn.
					currentValues.Add(values);
				}
				// The entry is stored under the passed key, not under a key matched by
				// keyComparer.
				target[key] = currentValues;
			}
			else
				currentValues.Add(values);
		}
		#endregion

		/// <summary>
		/// Lazily yields the keys whose values satisfy condition, in dictionary enumeration order;
		/// the checks run at first enumeration.
		/// </summary>
		public static IEnumerable<TKey> KeysOf<TKey, TValue>(this IDictionary<TKey, TValue> source, Predicate<TValue> condition)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			ValidationHelper.ValidateNonNullArgument(condition, "condition");

			if (source.Count == 0)
				yield break;

			foreach (var item in source)
				if (condition(item.Value))
					yield return item.Key;
		}

		/// <param name="source">It can be null then default value it is simply returned.</param>
		public static TValue Value<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			// A missing key and a null dictionary both give defaultValue.
			if (source == null || !source.TryGetValue(key, out value))
				value = defaultValue;
			return value;
		}

		/// <param name="source">It can be null then default value it is simply returned.</param>
		public static TValue Value<TKey, TValue>(this IDictionary<TKey, object> source, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			if (source == null)
				value = defaultValue;
			else
			{
				object objValue;
				// The stored object is used only if TypeHelper says it converts to TValue; the
				// conversion runs with a null culture, and an absent or unconvertible value yields
				// defaultValue.
				if (source.TryGetValue(key, out objValue) && TypeHelper.CanConvertTo<TValue>(objValue))
					value = TypeHelper.ConvertTo<TValue>(objValue, (System.Globalization.CultureInfo)null);
				else
					value = defaultValue;
			}
			return value;
		}

		/// <summary>
		/// Copies the entries, cloning each key and value through CloneOrThis; the new dictionary
		/// uses the default comparer for TKey, not the source's Comparer.
		/// </summary>
		public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) 
		{
			var ret = new Dictionary<TKey, TValue>(dictionary.Count);
			foreach (var item in dictionary)
				ret[LorsaRa.Common.Helper.CloneOrThis(item.Key)] = LorsaRa.Common.Helper.CloneOrThis(item.Value);
			return ret;
		}

		/// <summary>
		/// Finds the stored key that keyComparer calls equal to key by scanning every key, then
		/// looks that stored key up with the dictionary's own comparer, so the match works even
		/// when the two comparers differ. A null key or null comparer returns false with value at
		/// its default.
		/// </summary>
		public static bool TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
			out TValue value, IEqualityComparer<TKey> keyComparer)
		{
			value = default(TValue);
			if (key == null || TypeHelper.IsNull(keyComparer))
				return false;

			key = source.Keys.FirstOrDefault(k => keyComparer.Equals(key, k));
			// key != null covers the case where no key matched and FirstOrDefault returned the
			// default.
			return key != null && source.TryGetValue(key, out value);
		}
		#endregion

		#region KeyValuePair
		/// <summary>
		/// Builds a pair with the receiver as its key.
		/// </summary>
		public static KeyValuePair<K, V> ToKeyValuePair<K, V>(this K key, V value)
		{
			return new KeyValuePair<K, V>(key, value);
		}
		#endregion

		#region IEnumerable<T>
		#region Indexing
		/// <summary>
		/// An index that is negative or at or past Count returns defaultItem instead of throwing.
		/// </summary>
		public static T Item<T>(this IList<T> list, int index, T defaultItem = default(T))
		{
			if (index < 0 || index >= list.Count)
				return defaultItem;
			return list[index];
		}
		/// <summary>
		/// Returns defaultItem when the collection holds nothing under key.
		/// </summary>
		public static TItem Item<TKey, TItem>(this KeyedCollection<TKey, TItem> list, TKey key, TItem defaultItem = default(TItem)) 
		{
			if (!list.Contains(key))
				return defaultItem;
			return list[key];
		}
		#endregion

		#region Clone
		/// <summary>
		/// Lists go through Clone(IList&lt;T&gt;) and keep a list shape; other sequences become an
		/// array of cloned items.
		/// </summary>
		public static IEnumerable<T> Clone<T>(this IEnumerable<T> enumerable)
		{
			if (enumerable is IList<T>)
				return Clone(enumerable as IList<T>);
			else
				return CloneItems(enumerable);
		}
		#endregion

		#region Extended actions
		#region Actions
		/// <summary>
		/// Runs action on each item in order; an exception from action ends the loop.
		/// </summary>
		public static void Each<T>(this IEnumerable<T> source, Action<T> action)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			ValidationHelper.ValidateNonNullArgument(action, "action");

			foreach (var item in source)
				action(item);
		}
		#endregion

		#region WeightFunction Actions
		/// <summary>
		/// Returns the first item with the smallest weight, so on ties the earlier item wins; an
		/// empty source returns default(T). The start weight is double.MaxValue and the test is
		/// strict, so items weighing exactly MaxValue, or NaN, are never picked, and all-NaN
		/// weights return default(T).
		/// </summary>
		public static T MinItem<T>(this IEnumerable<T> source, Func<T, double> weightFunction)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			ValidationHelper.ValidateNonNullArgument(weightFunction, "weightFunction");

			T retItem = default(T);
			double retWeight = double.MaxValue;

			foreach (var item in source)
			{
				double weight = weightFunction(item);
				if (weight < retWeight)
				{
					retWeight = weight;
					retItem = item;
				}
			}
			return retItem;
		}

		/// <summary>
		/// Mirror of MinItem, starting from double.MinValue with a strict greater-than, so the
		/// first of equal maxima wins and empty input returns default(T).
		/// </summary>
		public static T MaxItem<T>(this IEnumerable<T> source, Func<T, double> weightFunction)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			ValidationHelper.ValidateNonNullArgument(weightFunction, "weightFunction");

			T retItem = default(T);
			double retWeight = double.MinValue;

			foreach (var item in source)
			{
				double weight = weightFunction(item);
				if (weight > retWeight)
				{
					retWeight = weight;
					retItem = item;
				}
			}
			return retItem;
		}
		#endregion
		#endregion

		#region Creation & Manipulation
		/// <summary>
		/// Lazy one-item sequence that yields item on each enumeration.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(this T item)
		{
			yield return item;
		}
		/// <summary>
		/// Returns the params array itself, so changes to that array show through the result.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(params T[] items)
		{
			return items;
		}

		/// <summary>
		/// count defaults to 1; Enumerable.Repeat rejects negative counts.
		/// </summary>
		public static IEnumerable<T> Repeat<T>(this T item, int count = 1)
		{
			return System.Linq.Enumerable.Repeat<T>(item, count);
		}

		/// <summary>
		/// Lazily yields all of source, then the extra items; neither is checked for null up front.
		/// </summary>
		public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, params T[] items)
		{
			foreach (var item in source)
				yield return item;
			foreach (var item in items)
				yield return item;
		}

		/// <summary>
		/// Flattens one level of nesting, keeping order.
		/// </summary>
		public static IEnumerable<T> Concat<T>(this IEnumerable<IEnumerable<T>> source)
		{
			return source.SelectMany(e => e);
		}
		#endregion

		#region Checking
		/// <summary>
		/// Any stops at the first item.
		/// </summary>
		public static bool IsEmpty<T>(this IEnumerable<T> source)
		{
			return !source.Any();
		}
		/// <summary>
		/// The reference test against Enumerable.Empty&lt;T&gt;() spots that shared empty instance
		/// without creating an enumerator; any other sequence is asked for a first item.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
		{
			return source == null || source == Enumerable.Empty<T>() || source.IsEmpty();
		}
		/// <summary>
		/// For lists, Count is read instead of enumerating.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IList<T> source)
		{
			return source == null || source.Count == 0;
		}

		/// <summary>
		/// Removes every item that matches, last first; returns how many were removed.
		/// </summary>
		public static int RemoveWhere<T>(this IList<T> source, Predicate<T> match)
		{
			int removed = 0;
			for (int i = source.Count - 1; i >= 0; i--)
			{
				if (match(source[i]))
				{
					source.RemoveAt(i);
					removed++;
				}
			}
			return removed;
		}

		/// <summary>
		/// Creates a fresh enumerator and asks for one item; a null source is rejected.
		/// </summary>
		public static bool IsEmpty(this IEnumerable source)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");

			return !source.GetEnumerator().MoveNext();
		}
		/// <summary>
		/// Null counts as empty; otherwise one item is requested.
		/// </summary>
		public static bool IsNullOrEmpty(this IEnumerable source)
		{
			if (source == null)
				return true;
			return !source.GetEnumerator().MoveNext();
		}

		/// <summary>
		/// True for a null value or one that reports IsEmpty.
		/// </summary>
		public static bool IsNullOrEmpty(this IMultiCultureValueBase multiCulture)
		{
			return multiCulture == null || multiCulture.IsEmpty;
		}
		#endregion

		#region Contains, IndexOf, AreEqual
		/// <summary>
		/// Stops at the first item the comparison accepts; item is the comparison's first argument.
		/// </summary>
		public static bool Contains<T>(this IEnumerable<T> source, T item, EqualityComparison<T> equalityComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			foreach (var current in source)
				if (equalityComparison(item, current))
					return true;

			return false;
		}

		/// <summary>
		/// Index-based twin for lists that needs no enumerator; Count is read once, before the
		/// loop.
		/// </summary>
		public static bool Contains<T>(this IList<T> source, T item, EqualityComparison<T> equalityComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			int count = source.Count;
			for (int index = 0; index < count; index++)
				if (equalityComparison(item, source[index]))
					return true;

			return false;
		}

		/// <summary>
		/// Matches only the same instance, whatever Equals the type defines.
		/// </summary>
		public static bool ContainsReference<T>(this IEnumerable<T> source, T item) where T : class
		{
			return source.Contains(item, ComparisonHelper<T>.ReferenceEqualityComparison);
		}
		public static bool ContainsReference<T>(this IList<T> source, T item) where T : class
		{
			return source.Contains(item, ComparisonHelper<T>.ReferenceEqualityComparison);
		}

		/// <summary>
		/// Each item is compared through the common Helper.Equals, with includeHierarchy passed on;
		/// the constraint requires items that expose a parent.
		/// </summary>
		public static bool Contains<T>(this IEnumerable<T> source, T item, bool includeHierarchy, EqualityComparison<T> equalityComparison = null) where T : class, IParent<T>
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			if (equalityComparison == null)
				equalityComparison = ComparisonHelper<T>.DefaultEqualityComparison;

			foreach (var current in source)
				if (LorsaRa.Common.Helper.Equals(current, item, equalityComparison, includeHierarchy))
					return true;

			return false;
		}
		#endregion

		#region CopyTo
		/// <summary>
		/// Appends source's items to target. clone is dropped for value types, which assignment
		/// copies anyway; otherwise each item passes through CloneOrThis. A List target takes
		/// everything in one AddRange call. Neither argument is null-checked.
		/// </summary>
		public static void CopyTo<T>(this IEnumerable<T> source, IList<T> target, bool clone)
		{
			if (clone && typeof(T).IsValueType)
				clone = false;

			if (!clone)
			{
				if (target is List<T>)
					(target as List<T>).AddRange(source);
				else
				{
					foreach (var item in source)
						target.Add(item);
				}
			}
			else
			{
				if (target is List<T>)
					(target as List<T>).AddRange(Enumerable.Select(source, item => LorsaRa.Common.Helper.CloneOrThis(item)));
				else
				{
					foreach (var item in source)
						target.Add(LorsaRa.Common.Helper.CloneOrThis(item));
				}
			}
		}

		/// <summary>
		/// Non-generic append, with no cloning.
		/// </summary>
		public static void CopyTo(this IEnumerable source, IList target)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");
			ValidationHelper.ValidateNonNullArgument(target, "target");

			foreach (var item in source)
				target.Add(item);
		}
		#endregion

		#region Complements
		/// <summary>
		/// Sizes the array with Count, which reads IList.Count or enumerates source once, then
		/// enumerates source again to fill it, so source must yield the same items both times. On
		/// both branches every item passes through CloneOrThis.
		/// </summary>
		public static T[] CloneItems<T>(this IEnumerable<T> source)
		{
			var items = new T[Count(source)];

			if (typeof(T).IsValueType)
			{
				int i = 0;
				foreach (var item in source)
					items[i++] = LorsaRa.Common.Helper.CloneOrThis(item);
			}
			else
			{
				int i = 0;
				foreach (var item in source)
					items[i++] = LorsaRa.Common.Helper.CloneOrThis(item);
			}
			return items;
		}
		#endregion

		#region Instances & Where
		/// <summary>
		/// Runs <paramref name="action"/> once for every reference-distinct item of <paramref name="source"/>.
		/// Careful: this is not a distinct implementer but an instance filter
		/// </summary>
		/// <typeparam name="T">Only supports the reference types so that the instance test could be done</typeparam>
		public static void ForEachInstance<T>(this IEnumerable<T> source, Action<T> action)
			where T : class
		{
			// Instances is lazy, so action runs on each distinct instance as soon as it is
			// yielded.
			foreach (var item in Instances(source))
				action(item);
		}

		/// <summary>
		/// gets reference-distinct items from <paramref name="source"/>
		/// </summary>
		/// <typeparam name="T">Only supports the reference types so that the instance test could be done</typeparam>
		/// <param name="source">to extract reference-distinct items</param>
		/// <returns> The instances.</returns>
		/// <example>
		/// When source is {a,b,c,a,b,c,a} then result is {a,b,c}
		/// </example>
		public static IEnumerable<T> Instances<T>(this IEnumerable<T> source) where T : class
		{
			// Yields an item only if no earlier position holds the same instance. For position i
			// it starts a new pass over source and compares the first i items by reference, since
			// == on a T constrained to class compares references. That is one pass per item, about
			// n²/2 comparisons in all, so source must be re-enumerable and keep its order.
			ValidationHelper.ValidateNonNullArgument(source, "source");

			int i = 0;
			foreach (var item in source)
			{
				int j = 0;
				bool exists = false;
				foreach (var item2 in source)
				{
					if (i == j)
						break;
					exists = (item == item2);
					if (exists)
						break;

					j++;
				}
				if (!exists)
					yield return item;
				i++;
			}
		}

		/// <summary>
		/// strictly one type
		/// </summary>
		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Type returnedItemType)
		{
			// Null items are dropped; the type test is TypeHelper.IsOfType against the single
			// type.
			ValidationHelper.ValidateNonNullArgument(source, "source");
			ValidationHelper.ValidateNonNullArgument(returnedItemType, "returnedItemType");

			foreach (var item in source)
				if (item != null && TypeHelper.IsOfType(item, returnedItemType))
					yield return item;
		}

		/// <summary>
		/// any of the given types
		/// </summary>
		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, params Type[] returnedItemTypes)
		{
			// Null items are dropped; an item passes when TypeHelper matches it with any of the
			// listed types.
			ValidationHelper.ValidateNonNullArgument(source, "source");

			foreach (var item in source)
				if (item != null && TypeHelper.IsOfType(item, returnedItemTypes))
					yield return item;
		}

		/// <summary>
		/// both conditions applied with OR
		/// </summary>
		/// <param name="includedTypes">if null then all types pas this criteria</param>
		/// <param name="excludedTypes">if null then no type passes this criteria</param>
		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, IEnumerable<Type> includedTypes, IEnumerable<Type> excludedTypes)
		{
			// An item is kept unless includedTypes is given and the item is null or of none of
			// those types, or excludedTypes is given and the non-null item is of one of them. A
			// null includedTypes admits everything and a null excludedTypes excludes nothing. With
			// both null, every item, nulls included, passes without any type test.
			ValidationHelper.ValidateNonNullArgument(source, "source");

			bool includeAll = includedTypes == null;
			bool excludeNone = excludedTypes == null;
			bool all = includeAll && excludeNone;

			foreach (var item in source)
			{
				if (!all)
				{
					bool isNull = item == null;
					if ((!includeAll && (isNull || !TypeHelper.IsOfType(item, includedTypes))) ||
						(!excludeNone && !isNull && TypeHelper.IsOfType(item, excludedTypes)))
						continue;
				}
				yield return item;
			}
		}

		/// <summary>
		/// Like OfType extension in Linq but T is a base class or interface.
		/// </summary>
		public static IEnumerable<TResult> Where<T, TResult>(this IEnumerable<T> source) where TResult : T
		{
			// The test uses is, which null items never pass.
			ValidationHelper.ValidateNonNullArgument(source, "source");

			foreach (var item in source)
				if (item is TResult)
					yield return (TResult)item;
		}

		/// <summary>
		/// A null predicate returns source itself, so an optional filter needs no branch at the
		/// call site.
		/// </summary>
		public static IEnumerable<T> WhereIfNonNull<T>(this IEnumerable<T> source, Func<T, bool> predicate) 
		{
			if (predicate == null)
				return source;
			return Enumerable.Where(source, predicate);
		}
		public static IEnumerable<T> WhereIfNonNull<T>(this IEnumerable<T> source, Func<T, int, bool> predicate) 
		{
			if (predicate == null)
				return source;
			return Enumerable.Where(source, predicate);
		}

		#endregion

		#region HasOnlyOneItem
		/// <summary>
		/// True only for exactly one item. firstItem gets the first item whenever there is one,
		/// even when more follow and the result is false. At most two items are read.
		/// </summary>
		public static bool HasOnlyOneItem<T>(this IEnumerable<T> source, out T firstItem)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");

			var enumerator = source.GetEnumerator();
			firstItem = default(T);

			if (!enumerator.MoveNext())
				return false;

			firstItem = enumerator.Current;
			return !enumerator.MoveNext();
		}

		public static bool HasOnlyOneItem<T>(this IEnumerable<T> source)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");

			var enumerator = source.GetEnumerator();
			if (!enumerator.MoveNext())
				return false;

			return !enumerator.MoveNext();
		}

		public static bool HasOnlyOneItem(this IEnumerable source, out object firstItem)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");

			var enumerator = source.GetEnumerator();
			firstItem = null;

			if (!enumerator.MoveNext())
				return false;

			firstItem = enumerator.Current;
			return !enumerator.MoveNext();
		}

		public static bool HasOnlyOneItem(this IEnumerable source)
		{
			ValidationHelper.ValidateNonNullArgument(source, "source");

			var enumerator = source.GetEnumerator();
			if (!enumerator.MoveNext())
				return false;

			return !enumerator.MoveNext();
		}
		#endregion

		#region ToText

		/// <summary>
		/// A null items sequence returns null. The delimiter is written only once the builder holds
		/// text, so leading items that render empty add nothing: ["", "a", "b"] with "," gives
		/// "a,b". A null item without itemToString contributes nothing, and a null or empty
		/// delimiter joins the texts directly.
		/// </summary>
		public static string ToText<T>(this IEnumerable<T> items, Func<T, string> itemToString = null, string itemDelimiter = "\n")
		{
			if (items == null)
				return null;

			var builder = new System.Text.StringBuilder();

			bool useDelimiter = !String.IsNullOrEmpty(itemDelimiter);
			string itemText;
			foreach (var item in items)
			{
				if (useDelimiter && builder.Length > 0)
					builder.Append(itemDelimiter);

				itemText = itemToString == null
					? (item == null ? null : item.ToString())
					: itemToString(item);
				builder.Append(itemText);
			}
			return builder.ToString();
		}

		/// <summary>
		/// A tab in format splits it: the part before the tab is the per-item format and the rest
		/// is the delimiter, so "N2\t; " formats each item with "N2" and joins with "; ". Without a
		/// tab the delimiter is a newline. Items are formatted by the text Helper.Format.
		/// </summary>
		public static string ToText<T>(this IEnumerable<T> items, string format, IFormatProvider formatProvider = null)
		{
			string itemDelimiter = "\n";
			if (!String.IsNullOrEmpty(format))
			{
				int index = format.IndexOf('\t');
				if (index >= 0)
				{
					itemDelimiter = format.Substring(index + 1);
					format = format.Substring(0, index);
				}
			}
			return items.ToText<T>(i => LorsaRa.Common.Text.Helper.Format(i, format, formatProvider), itemDelimiter);
		}
		#endregion

		#region Non-Generic Conversion
		/// <summary>
		/// Lazy non-generic projection; predicate runs on each item as it is read.
		/// </summary>
		public static IEnumerable<T> Select<T>(this IEnumerable source, Func<object, T> predicate)
		{
			foreach (var item in source)
				yield return predicate(item);
		}
		#endregion

		#region Extra Methods

		/// <summary>
		/// Wrapps IEnumerable with IEnumerable that one quick loop selects all objects from the given collection.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns> The <see cref="IEnumerable"/>. </returns>
		public static IEnumerable SelectMany(this IEnumerable source, bool skipNull= false)
		{            
			// Flattens one level: an item that is itself IEnumerable contributes its elements, and
			// other items are yielded as they are. Strings are IEnumerable, so a string item
			// yields its characters. skipNull drops null inner elements and null top-level items;
			// a null item is not IEnumerable, so it reaches the second check.
			foreach (var item in source)
			{
				IEnumerable enumerable = item as IEnumerable;
				if (enumerable != null)
				{
					foreach (var innerItem in enumerable)
					{
						if (skipNull && innerItem == null)
							continue;
                        
						yield return innerItem;
					}
					continue;
				}
				if (skipNull && item == null)
					continue;
				yield return item;
			}
		}

		/// <summary>
		/// Takes exactly <paramref name="count"/> items from the <paramref name="source"/>,
		/// padded with <paramref name="defaultItem"/>s when the source has fewer.
		/// </summary>
		public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable<T> source, int count, T defaultItem)
		{
			// A negative count fails validation; zero returns an empty sequence.
			ValidationHelper.ValidateArgument(count, 0, ComparisonOperators.GreaterOrEqual, "count");

			if (count == 0)
				return Enumerable.Empty<T>();

			// Count enumerates the Take result once to size the padding, and the returned sequence
			// reads source again when enumerated. Source [1, 2] with count 4 and default 0 gives
			// [1, 2, 0, 0].
			var ret = source.Take(count);
			var c = Count(ret);
			if (c < count)
				ret = Enumerable.Concat(ret, Repeat(defaultItem, count - c));

			return ret;
		}
		public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable<T> source, int count)
		{
			return TakeOrDefault(source, count, default(T));
		}

		/// <summary>
		/// Skips from items, then takes or pads; from must be non-negative.
		/// </summary>
		public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable<T> source, int from, int count, T defaultItem)
		{
			ValidationHelper.ValidateArgument(from, 0, ComparisonOperators.GreaterOrEqual, "from");
			if (from > 0)
				source = source.Skip(from);
			return source.TakeOrDefault(count, defaultItem);
		}
		public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable<T> source, int from, int count)
		{
			return TakeOrDefault(source, from, count, default(T));
		}

		/// <summary>
		/// OfType drops non-T items before taking.
		/// </summary>
		public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable source, int count, T defaultItem)
		{
			return source.OfType<T>().TakeOrDefault(count, defaultItem);
		}
		public static IEnumerable<T> TakeOrDefault<T>(this IEnumerable source, int count)
		{
			return source.TakeOrDefault<T>(count, default(T));
		}

		/// <summary>
		/// Reads only the first element; an empty source gives defaultItem rather than default(T).
		/// </summary>
		public static T FirstOrDefault<T>(this IEnumerable<T> source, T defaultItem)
		{
			var enumerator = source.GetEnumerator();
			if (enumerator.MoveNext())
				return enumerator.Current;
			return defaultItem;
		}
		/// <summary>
		/// Returns the first item of type T, or defaultItem when there is none.
		/// </summary>
		public static T FirstOrDefault<T>(this IEnumerable source, T defaultItem)
		{
			return source.OfType<T>().FirstOrDefault(defaultItem);
		}
		public static T FirstOrDefault<T>(this IEnumerable source)
		{
			return source.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Loops through items in <paramref name="source"/> and returns the first one
		/// requested with the <paramref name="predicates"/> predicate.
		/// <para>If no items match any of the <paramref name="predicates"/> then
		/// <paramref name="defaultItem"/> is returned.</para>
		/// <see cref="FirstOrDefault&lt;T&gt;(IEnumerable, T)"/> that uses pure first
		/// item same like LINQ <see cref="Enumerable.FirstOrDefault&lt;T&gt;(IEnumerable&lt;T&gt;)"/>.
		/// </summary>
		public static T FirstOrDefault<T>(this IEnumerable source, T defaultItem, params Predicate<T>[] predicates)
		{
			// Without predicates, the result is the first T or default(T), and defaultItem is not
			// used on that path. Otherwise the predicates are tried in order and each scans every
			// T item, so predicate order outranks item order: items [x, y] with predicates
			// [matches y, matches x] give y.
			if (predicates.IsNullOrEmpty())
				return source.FirstOrDefault<T>();

			var items = source.OfType<T>();
			foreach (var predicate in predicates)
				foreach (var item in items)
					if (predicate(item))
						return item;

			return defaultItem;
		}

		/// <summary>
		/// This will return the first non generic IEnumerable item
		/// </summary>
		/// <param name="source">
		/// source IEnumerable non generic collection
		/// </param>
		public static object FirstNonGeneric(this IEnumerable source)
		{
			// Reset is attempted and any exception from it ignored, because iterator-method
			// enumerators and others do not support it. An empty source raises
			// InvalidOperationException.
			var enumerator = source.GetEnumerator();
			try
			{
				enumerator.Reset();
			}
			catch { }
			if (enumerator.MoveNext())
			{
				return enumerator.Current;
			}
			throw new InvalidOperationException("The source sequence is empty.");
		}

		/// <summary>
		/// Lazily drops null items.
		/// </summary>
		public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source)
		{
			return source.Where(i => i != null);
		}

		/// <summary>
		/// Items that are not IEnableable always pass; enableable ones pass only when enabled.
		/// </summary>
		public static IEnumerable<T> Enabled<T>(this IEnumerable<T> source)
		{
			return source.Where(i => !(i is IEnableable) || ((IEnableable)i).IsEnabled);
		}

		/// <summary>
		/// LINQ Except returns distinct items, so besides dropping item it collapses duplicates:
		/// [a, a, b] except b gives [a].
		/// </summary>
		public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item)
		{
			return source.Except(item.ToEnumerable());
		}
		public static IEnumerable<T> Except<T>(this IEnumerable<T> source, params T[] items)
		{
			return source.Except((IEnumerable<T>)items);
		}

		/// <summary>
		/// IList sources report Count directly, a null source gives 0, and other sources are
		/// enumerated to the end.
		/// </summary>
		public static int Count(this IEnumerable source)
		{
			if (source is IList)
				return (source as IList).Count;
			int count = 0;
			if (source.IsNullOrEmpty())
				return count;
			var enumerator = source.GetEnumerator();
			while (enumerator.MoveNext())
				count++;
			return count;
		}

		/// <summary>
		/// A null or empty source gives an empty collection, never null.
		/// </summary>
		public static StringCollection ToStringCollection(this IEnumerable<string> source)
		{
			var ret = new StringCollection();
			if (source.IsNullOrEmpty())
				return ret;
			foreach (var item in source)
				ret.Add(item);
			return ret;
		}
		#endregion 

		#region Extended IEnumerable<T> with support for multi-cultured T 
		/// <summary>
		/// Shared Type of the multi-culture string interface, assigned once.
		/// </summary>
		public static readonly Type MultiCultureStringType = typeof(IMultiCulture<string>);

		/// <summary>
		/// The same reference, two nulls included, is equal, and exactly one null is unequal.
		/// Otherwise every culture of value must be present in other with the same text. Cultures
		/// found only in other are not checked, so {en} and {en, de} with the same en text count as
		/// equal.
		/// </summary>
		public static bool MultiCultureStringEquals(this IMultiCulture<string> value, IMultiCulture<string> other)
		{
			if (value == other)
				return true;

			if (TypeHelper.IsNull(value) ^ TypeHelper.IsNull(other))
				return false;

			foreach (var culture in value.Cultures)
			{
				if (!other.Contains(culture))
					return false;

				if (!((IIndexer<System.Globalization.CultureInfo, string>)value)[culture].Equals(((IIndexer<System.Globalization.CultureInfo, string>)other)[culture]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// For each culture of format, formats that culture's text with args resolved to the same
		/// culture by GetValues, then builds the result from alternating culture and text entries.
		/// </summary>
		public static MultiCulture<string> Format(this IMultiCulture<string> format, params object[] args)
		{
			ValidationHelper.ValidateNonNullArgument(format, "format");

			var items = new List<object>();
			foreach (var culture in format.Cultures)
			{
				items.Add(culture);
				items.Add(String.Format(culture, ((IIndexer<System.Globalization.CultureInfo, string>)format)[culture], GetValues(culture, args)));
			}

			return new MultiCulture<string>(items.ToArray());
		}

		/// <summary>
		/// Collects the cultures of all multi-culture arguments in first-seen order without
		/// repeats, so args carrying {en, de} and {de, fr} give en, de, fr. With no such argument
		/// only the invariant culture is used. The single format string is then formatted once per
		/// culture.
		/// </summary>
		public static MultiCulture<string> MultiCultureFormat(this string format, params object[] args)
		{
			ValidationHelper.ValidateNonNullArgument(format, "format");

			// calculate cultures to cover
			var cultures = new List<System.Globalization.CultureInfo>();
			foreach (var arg in args)
				if (arg is IMultiCultureValueBase)
					foreach (var culture in (arg as IMultiCultureValueBase).Cultures)
						if (!cultures.Contains(culture))
							cultures.Add(culture);
			if (cultures.Count == 0)
				cultures.Add(System.Globalization.CultureInfo.InvariantCulture);

			// format
			var items = new List<object>(cultures.Count * 2);
			foreach (var culture in cultures)
			{
				items.Add(culture);
				items.Add(String.Format(culture, format, GetValues(culture, args)));
			}

			return new MultiCulture<string>(items.ToArray());
		}

		/// <summary>
		/// Resolves any multi-culture arguments to culture before a single String.Format.
		/// </summary>
		public static string MultiCultureFormat(this string format, System.Globalization.CultureInfo culture, params object[] args)
		{
			args = GetValues(culture, args);
			return String.Format(culture, format, args);
		}

		/// <summary>
		/// Picks format's text for culture through the indexer with a null default, then formats it
		/// for that culture.
		/// </summary>
		public static string Format(this IMultiCulture<string> format, System.Globalization.CultureInfo culture, params object[] args)
		{
			ValidationHelper.ValidateNonNullArgument(format, "format");
			return ((IIndexerWithDefaultValue<System.Globalization.CultureInfo, string>)format)[culture, null].MultiCultureFormat(culture, args);
		}

		/// <summary>
		/// Nulls sort first: two nulls give 0, a null a gives -1 and a null b gives 1. Otherwise
		/// each side's text for culture, null when missing, is compared by String.Compare under
		/// options.
		/// </summary>
		public static int Compare(this IMultiCulture<string> a, IMultiCulture<string> b, System.Globalization.CompareOptions options, System.Globalization.CultureInfo culture)
		{
			if (a == null && b == null)
				return 0;
			if (a == null)
				return -1;
			if (b == null)
				return 1;

			string aText = ((IIndexerWithDefaultValue<System.Globalization.CultureInfo, string>)a)[culture, null];
			string bText = ((IIndexerWithDefaultValue<System.Globalization.CultureInfo, string>)b)[culture, null];
			return String.Compare(aText, bText, culture, options);
		}

		public static int CompareCurrent(this IMultiCulture<string> a, IMultiCulture<string> b, System.Globalization.CompareOptions options)
		{
			// Compares in the thread's current culture.
			return a.Compare(b, options, System.Globalization.CultureInfo.CurrentCulture);
		}

		public static int CompareCurrentUI(this IMultiCulture<string> a, IMultiCulture<string> b, System.Globalization.CompareOptions options)
		{
			// Compares in the thread's current UI culture.
			return a.Compare(b, options, System.Globalization.CultureInfo.CurrentUICulture);
		}

		/// <summary>
		/// A null value gives default(T).
		/// </summary>
		public static T CurrentOrDefault<T>(this IMultiCulture<T> value)
		{
			return value == null ? default(T) : value.Current;
		}

		public static T CurrentUIOrDefault<T>(this IMultiCulture<T> value)
		{
			return value == null ? default(T) : value.CurrentUI;
		}

		/// <summary>
		/// Fills a new array, leaving args untouched; each element goes through GetValue.
		/// </summary>
		private static object[] GetValues(System.Globalization.CultureInfo culture, params object[] args)
		{
			object[] ret = new object[args.Length];
			for (int iArg = args.Length - 1; iArg >= 0; iArg--)
				ret[iArg] = GetValue(culture, args[iArg]);
			return ret;
		}
		/// <summary>
		/// A multi-culture value becomes its text for culture, or null when it has none; other
		/// values pass through unchanged.
		/// </summary>
		private static object GetValue(System.Globalization.CultureInfo culture, object value)
		{
			return (value is IMultiCultureValueBase ? ((IIndexerWithDefaultValue<System.Globalization.CultureInfo>)(value as IMultiCultureValueBase))[culture, null] : value);
		}
		#endregion

		#region Extended List<ItemQuantity<ItemQuantity<Item, double>>>
		#region Sum
		/// <summary>
		/// Builds the summed list with the common Helper.Sum, then replaces the list's contents in
		/// one suppressed-notification block followed by a single reset. Returns true when the item
		/// count changed.
		/// </summary>
		public static bool Sum<T>(this ItemQuantityList<T, double> list, bool writable = false, IEqualityComparer<T> comparer = null)
		{
			var newList = LorsaRa.Common.Helper.Sum<T>((IEnumerable<IItemQuantity<T, double>>)list, writable, comparer);
			// The count is captured before the contents are replaced, for the comparison at the
			// end.
			var c = list.Count;

			using (list.SuppressChangeNotifications())
			{
				list.Clear();
				list.AddRange(newList);
			}
			list.OnItemsReset();

			return c != list.Count;
		}
		#endregion

		#region AddOrAppend
		/// <param name="list">
		/// item list to set back quantity to (usually / in most cases used as source itself)
		/// </param>
		public static void AddOrAppend<I>(this ItemQuantityWritableList<I, float> list, IItemQuantityWritable<I, float> item, 
			EqualityComparison<I> itemComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(item, "item");

			// Hands the list's AddOrAppend an addition for float quantities.
			list.AddOrAppend(item, (i1, i2) => i1 + i2, itemComparison);
		}

		/// <param name="list">
		/// item list to set back quantity to (usually / in most cases used as source itself)
		/// </param>
		public static void AddOrAppend<I>(this ItemQuantityWritableList<I, double> list, IItemQuantityWritable<I, double> item, 
			EqualityComparison<I> itemComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(item, "item");

			// The same call for double quantities.
			list.AddOrAppend(item, (i1, i2) => i1 + i2, itemComparison);
		}

		/// <param name="list">
		/// item list to set back quantity to (usually / in most cases used as source itself)
		/// </param>
		/// <param name="item">
		/// used to extract item and quantity values (source)
		/// </param>
		public static void AddOrAppend<I>(this ItemQuantityWritableList<I, short> list, IItemQuantityWritable<I, short> item, 
			EqualityComparison<I> itemComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(item, "item");

			// In C#, short + short yields int, so the sum is cast back to short.
			list.AddOrAppend(item, (i1, i2) => (short)(i1 + i2), itemComparison);
		}

		/// <param name="list">
		/// item list to set back quantity to (usually / in most cases used as source itself)
		/// </param>
		/// <param name="item">
		/// used to extract item and quantity values (source)
		/// </param>
		public static void AddOrAppend<I>(this ItemQuantityWritableList<I, int> list, IItemQuantityWritable<I, int> item, 
			EqualityComparison<I> itemComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(item, "item");

			// The same call for int quantities.
			list.AddOrAppend(item, (i1, i2) => i1 + i2, itemComparison);
		}

		/// <param name="list">
		/// item list to set back quantity to (usually / in most cases used as source itself)
		/// </param>
		/// <param name="item">
		/// used to extract item and quantity values (source)
		/// </param>
		public static void AddOrAppend<I>(this ItemQuantityWritableList<I, long> list, IItemQuantityWritable<I, long> item, EqualityComparison<I> itemComparison = null)
		{
			ValidationHelper.ValidateNonNullArgument(list, "list");
			ValidationHelper.ValidateNonNullArgument(item, "item");

			// The same call for long quantities.
			list.AddOrAppend(item, (i1, i2) => i1 + i2, itemComparison);
		}
		#endregion AddOrAppend
		#endregion Extended List<ItemQuantity<ItemQuantity<Item, double>>>

		#region Extended List<string>
		/// <summary>
		/// Joins the non-empty parts with ", " in order: ["a", "", null, "b"] gives "a, b". Input
		/// with no non-empty part gives null rather than an empty string.
		/// </summary>
		public static string Concat(params string[] parts)
		{
			string text = null;
			foreach (string part in parts.Where<string>(p => !String.IsNullOrEmpty(p)))
				text = String.IsNullOrEmpty(text) ? part : text + ", " + part;
			return text;
		}
		#endregion
		#endregion

		#region IQueryable<T>
		#region Extra Methods
		/// <summary>
		/// A null expression leaves the query unchanged, so no Where is added to the expression
		/// tree.
		/// </summary>
		public static IQueryable<T> WhereIfNonNull<T>(this IQueryable<T> source, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
		{
			if (predicate == null)
				return source;
			return source.Where(predicate);
		}
		/// <summary>
		/// Indexed-predicate form with the same null rule.
		/// </summary>
		public static IQueryable<T> WhereIfNonNull<T>(this IQueryable<T> source, System.Linq.Expressions.Expression<Func<T, int, bool>> predicate)
		{
			if (predicate == null)
				return source;
			return source.Where(predicate);
		}
		#endregion
		#endregion

		#region Extended IContent<T>, Extended IChildren<T>
		#region IContent<T>
		/// <summary>
		/// True when Content is non-null and holds at least one item.
		/// </summary>
		public static bool HasContent<T>(this IContent<T> item)
		{
			return !item.Content.IsNullOrEmpty();
		}

		/// <summary>
		/// Depth-first pre-order: each item is yielded before its own content, recursing through
		/// nested iterators; a null Content yields nothing.
		/// </summary>
		public static IEnumerable<T> AllContent<T>(this IContent<T> content)
		{
			var items = content.Content;
			if (items == null)
				yield break;
			foreach (var item in items)
			{
				yield return item;
				if (item is IContent<T>)
					foreach (var subContent in (item as IContent<T>).AllContent<T>())
						yield return subContent;
			}
		}

		/// <summary>
		/// Yields content first, then all of its nested content if it is an IContent&lt;T&gt;.
		/// </summary>
		public static IEnumerable<T> ThisAndAllContent<T>(this T content)
		{
			yield return content;
			if (content is IContent<T>)
				foreach (var subContent in (content as IContent<T>).AllContent<T>())
					yield return subContent;
		}

		/// <summary>
		/// Expands each source item with its nested content, keeping source order.
		/// </summary>
		public static IEnumerable<T> ItemsAndAllContent<T>(this IEnumerable<T> source)
		{
			foreach (var item in source)
				foreach (var itemOrSub in item.ThisAndAllContent())
					yield return itemOrSub;
		}
		#endregion

		#region IChildren<T>
		/// <summary>
		/// True when Children is non-null and holds at least one item.
		/// </summary>
		public static bool HasChildren<T>(this IChildren<T> item)
		{
			return !item.Children.IsNullOrEmpty();
		}

		/// <summary>
		/// The same pre-order walk as AllContent, over Children.
		/// </summary>
		public static IEnumerable<T> AllChildren<T>(this IChildren<T> children)
		{
			var items = children.Children;
			if (items == null)
				yield break;
			foreach (var item in items)
			{
				yield return item;
				if (item is IChildren<T>)
					foreach (var subChild in (item as IChildren<T>).AllChildren<T>())
						yield return subChild;
			}
		}

		/// <summary>
		/// Items for which leafPredicate returns true are yielded but not descended into.
		/// </summary>
		public static IEnumerable<T> AllChildren<T>(this IChildren<T> children, Predicate<T> leafPredicate)
		{
			var items = children.Children;
			if (items == null)
				yield break;
			foreach (var item in items)
			{
				yield return item;
				if (!leafPredicate(item) && item is IChildren<T>)
					foreach (var subChild in (item as IChildren<T>).AllChildren<T>(leafPredicate))
						yield return subChild;
			}
		}

		/// <summary>
		/// The constraint lets children be yielded as TBase and walked as IChildren&lt;TBase&gt;
		/// without type tests.
		/// </summary>
		public static IEnumerable<TBase> ThisAndAllChildren<T, TBase>(this T children)
			where T : TBase, IChildren<TBase>
		{
			yield return children;
			foreach (var subChild in children.AllChildren<TBase>())
				yield return subChild;
		}
		/// <summary>
		/// A T that does not implement IChildren&lt;T&gt; yields only itself.
		/// </summary>
		public static IEnumerable<T> ThisAndAllChildren<T>(this T children)
		{
			yield return children;
			if (children is IChildren<T>)
				foreach (var subChild in (children as IChildren<T>).AllChildren<T>())
					yield return subChild;
		}
		/// <summary>
		/// leafPredicate applies to the start item too, so a leaf start yields only itself.
		/// </summary>
		public static IEnumerable<T> ThisAndAllChildren<T>(this T children, Predicate<T> leafPredicate)
		{
			yield return children;
			if (!leafPredicate(children) && (children is IChildren<T>))
				foreach (var subChild in (children as IChildren<T>).AllChildren<T>(leafPredicate))
					yield return subChild;
		}

		/// <summary>
		/// Expands each source item with all of its descendants, keeping source order.
		/// </summary>
		public static IEnumerable<T> ItemsAndAllChildren<T>(this IEnumerable<T> source)
		{
			foreach (var item in source)
				foreach (var itemOrSub in item.ThisAndAllChildren())
					yield return itemOrSub;
		}
		#endregion 
		#endregion 

		#region Extended IHaveDynamicProperties
		#region Value
		/// <summary>
		/// This is an overriden value getter for the given <see cref="DynamicProperties"/> type.
		/// </summary>
		public static T Value<T>(this DynamicProperties item, DynamicProperty property)
		{
			// Casts the stored object to T; the cast fails when the stored value is not a T.
			return (T)item[property];
		}
		#endregion

		#region Extension
		/// <summary>
		/// This is an overriden value getter for the given <paramref name="item"/>, same as <see cref="Value&lt;T&gt;(DynamicProperties, DynamicProperty)"/>.
		/// </summary>
		public static T Value<T>(this IHaveDynamicProperties item, DynamicProperty property)
		{
			// Reads through the item's DP property.
			return item.DP.Value<T>(property);
		}

		/// <summary>
		/// This is an overriden value setter for the given <paramref name="item"/>.
		/// </summary>
		public static bool SetValue<T>(this IHaveDynamicProperties item, DynamicProperty property, T value)
		{
			// Returns whatever the DP property's SetValue reports.
			return item.DP.SetValue(property, value);
		}

		/// <summary>
		/// This is an overriden value clearer for the given <paramref name="item"/>.
		/// </summary>
		public static bool ClearValue(this IHaveDynamicProperties item, DynamicProperty property)
		{
			// Returns whatever the DP property's ClearValue reports.
			return item.DP.ClearValue(property);
		}
		#endregion
		#endregion

		#region MuliCulture<T>
		#region Constructors
		/// <param name="invariantValue">becomes the <see cref="IMultiCulture&lt;T>.Invariant"/> value.</param>
		public static MultiCulture<T> Invariant<T>(this T invariantValue)
		{
			// Wraps the value as the invariant entry of a new MultiCulture.
			return new MultiCulture<T>(invariantValue);
		}

		/// <param name="value">sets the value of this collection to the value of <paramref name="value"/> 
		/// in <see cref="System.Globalization.CultureInfo.CurrentCulture"/>.</param>
		public static MultiCulture<T> Current<T>(this T value)
		{
			// Stores value under the thread's current culture.
			return value.ForCulture(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <param name="value">sets the value of this collection to the value of <paramref name="value"/> 
		/// in <see cref="System.Globalization.CultureInfo.CurrentUICulture"/>.</param>
		public static MultiCulture<T> CurrentUI<T>(this T value)
		{
			// Stores value under the thread's current UI culture.
			return value.ForCulture(System.Globalization.CultureInfo.CurrentUICulture);
		}

		/// <param name="value">sets the value of this collection to the value of <paramref name="value"/> for it's <paramref name="culture"/>.</param>
		public static MultiCulture<T> ForCulture<T>(this T value, System.Globalization.CultureInfo culture)
		{
			// Stores value under the given culture.
			return new MultiCulture<T>(culture, value);
		}
		#endregion Constructors
		#endregion MuliCulture<T>

		#region ICollection<T>
		/// <summary>
		/// Both arguments are null-checked before anything is added; items then go in one by one
		/// through ICollection.Add.
		/// </summary>
		public static void Add<T>(this ICollection<T> source, IEnumerable<T> items)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (items == null)
				throw new ArgumentNullException("items");

			foreach (var item in items)
				source.Add(item);
		}

		/// <summary>
		/// A List&lt;T&gt; gets one AddRange call; other lists get one Add per item.
		/// </summary>
		public static void TryAddRange<T>(this IList<T> source, IEnumerable<T> items)
		{
			if (source is List<T>)
				(source as List<T>).AddRange(items);
			else
				foreach (var item in items)
					source.Add(item);
		}
		#endregion

		#region SpecializedCollection<string>
		/// <summary>
		/// A key not yet present goes through the dictionary's Add; an existing key's list receives
		/// value only if no equal value is there already.
		/// </summary>
		public static void AddNotContained<Key, Value>(this MultiDictionary<Key, Value> source, Key key, Value value)
		{
			IList<Value> items = null;
			if (!source.TryGetValue(key, out items))
				source.Add(key, value);
			else
				items.AddNotContained(value);
		}
		#endregion

		#region List<T>
		/// <summary>
		/// missing is the wanted count minus the free slots, Capacity - Count: Capacity 10, Count 8
		/// and 5 wanted give 3, raising Capacity to 13. Enough room leaves Capacity unchanged.
		/// </summary>
		public static void EnsureCapacity<T>(this List<T> list, int numberOfItemsWeWillAdd)
		{
			int missing = numberOfItemsWeWillAdd - list.Capacity + list.Count;
			if (missing > 0)
				list.Capacity += missing;
		}

		/// <summary>
		/// A List&lt;T&gt; is handled as in EnsureCapacity, IListWithCapacity lists handle it
		/// themselves, and other lists are left alone.
		/// </summary>
		public static void TryEnsureCapacity<T>(this IList<T> Ilist, int numberOfItemsWeWillAdd)
		{
			var list = Ilist as List<T>;
			if (list != null)
			{
				int missing = numberOfItemsWeWillAdd - list.Capacity + list.Count;
				if (missing > 0)
					list.Capacity += missing;
			}
			else if (Ilist is IListWithCapacity)
				(Ilist as IListWithCapacity).EnsureCapacity(numberOfItemsWeWillAdd);
		}

		/// <summary>
		/// Removes item(s) from a sorted list using a binary search. A comparer is required.
		/// For lists that are sorted by an attribute only not by reference (enum, string, int...) it is a lot faster
		/// to remove a reference when there are many of them.
		/// </summary>
		public static bool RemoveItemUsingBinarySearch<T>(this List<T> items, T item, IComparer<T> comparer)
		{
			// The list must be sorted by comparer. BinarySearch lands on some item with an equal
			// sort key, so the run of equal keys is checked on both sides for the same reference.
			// If that fails, List.Remove removes the first item equal under default equality.
			int index = items.BinarySearch(item, comparer);

			if (index >= 0)
			{
				// we've found an item whos sorted value equals the item we're removing.
				// This could be the item we're looking for or another item with the same sorted value.

				// look at following items after the index for same reference.
				// and continue until we find a different value or run out of items.
				for (int i = index; i < items.Count; i++)
				{
					// is this def the item
					if ((object)items[i] == (object)item)
					{
						items.RemoveAt(i);
						return true;
					}

					// Is this a different value
					if (comparer.Compare(items[i], item) != 0)
						break;
				}

				// look at items before the index for same reference.
				// and continue until we find a different value or run out of items.
				for (int i = index - 1; i >= 0; i--)
				{
					// is this def the item
					if ((object)items[i] == (object)item)
					{
						items.RemoveAt(i);
						return true;
					}

					// is this a different value
					if (comparer.Compare(items[i], item) != 0)
						break;
				}
			}

			// unable to find the item by BinarySearch.
			// We're now going to use the inefficient - sequential list item removal.
			return items.Remove(item);
		}
		#endregion
	
		/// <summary>
		/// Value of the item, or of its nearest ancestor whose value differs from the one that triggers inheritance.
		/// </summary>
		public static TValue GetInheritableValue<TValue, T>(this IParent<T> item, Func<T, TValue> getValue, TValue valueTriggerringInheritance = default(TValue)) where T : class, IParent<T>
		{
			// Walks up while the value equals the inheritance trigger and a parent exists. With
			// trigger null and values null, null, "x" for the item, its parent and its
			// grandparent, the result is "x". At the root, the root's value is returned even if it
			// is the trigger.
			T current = item as T;
			TValue value = getValue(current);
			while (EqualityComparer<TValue>.Default.Equals(value, valueTriggerringInheritance) && current.Parent != null)
			{
				current = current.Parent;
				value = getValue(current);
			}
			return value;
		}

		/// <summary>
		/// This value unless it triggers inheritance, then the parent's value.
		/// </summary>
		public static TValue GetInheritableValue<TValue, T>(this IParent<T> item, TValue thisValue, Func<T, TValue> getParentValue, TValue valueTriggerringInheritance = default(TValue)) where T : class, IParent<T>
		{
			// Goes up one step only: thisValue is returned unless it is the trigger and a parent
			// exists, and in that case getParentValue alone decides the parent's value.
			if (!EqualityComparer<TValue>.Default.Equals(thisValue, valueTriggerringInheritance) || item.Parent == null)
				return thisValue;
			return getParentValue(item.Parent);
		}
	}
}
