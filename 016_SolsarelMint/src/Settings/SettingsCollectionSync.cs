/*
 * Builds a fresh ObservableCollection from the current one plus a DynamicData change set, with one
 * method for keyed caches and one for plain lists. Both treat a null current collection as empty,
 * and with no changes they return that collection as it is. Otherwise they return a new instance,
 * so the caller must assign the result back. The list path matches items by value equality, and
 * the cache path rebuilds a key-to-item map and sorts it by key.
 */
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Solsarel.Mint.Settings
{
    internal static class SettingsCollectionSync
    {
        public static ObservableCollection<T> ApplyCacheChanges<T, TKey>(
            ObservableCollection<T> currentItems,
            IChangeSet<T, TKey> changes,
            Func<T, TKey> keySelector,
            IComparer<TKey> keyComparer = null)
        {
            if (currentItems == null)
            {
                currentItems = new ObservableCollection<T>();
            }

            if (changes == null || changes.Count == 0)
            {
                return currentItems;
            }

            // Keyed snapshot of the current items. Null items are dropped, and a later item with a
            // duplicate key replaces an earlier one.
            var mapped = new Dictionary<TKey, T>();
            foreach (T item in currentItems.Where(item => item is not null))
            {
                mapped[keySelector(item)] = item;
            }

            foreach (Change<T, TKey> change in changes)
            {
                if (change.Reason == ChangeReason.Moved)
                {
                    continue;
                }

                if (change.Reason == ChangeReason.Remove)
                {
                    mapped.Remove(change.Key);
                    continue;
                }

                if (change.Current is not null)
                {
                    // Add, Update and Refresh store the new item under keySelector of that item,
                    // not under change.Key.
                    mapped[keySelector(change.Current)] = change.Current;
                }
            }

            // Order comes only from the key, and without a comparer the default one is used, which
            // throws if TKey is not comparable. Example: items B(key 1) and A(key 2), with Add
            // C(key 3) and Remove key 2, yield B then C.
            return new ObservableCollection<T>(keyComparer is null
                ? mapped.OrderBy(pair => pair.Key).Select(pair => pair.Value)
                : mapped.OrderBy(pair => pair.Key, keyComparer).Select(pair => pair.Value));
        }

        public static ObservableCollection<T> ApplyListChanges<T>(
            ObservableCollection<T> currentItems,
            IChangeSet<T> changes)
        {
            if (currentItems == null)
            {
                currentItems = new ObservableCollection<T>();
            }

            if (changes == null || changes.Count == 0)
            {
                return currentItems;
            }

            // Works on a copy, so the caller's collection is not edited in place.
            var updatedItems = currentItems.ToList();

            foreach (Change<T> change in changes)
            {
                // Move reasons have no case and leave the copy as it is.
                switch (change.Reason)
                {
                    case ListChangeReason.Clear:
                        updatedItems.Clear();
                        break;

                    case ListChangeReason.Add:
                    case ListChangeReason.Replace:
                    case ListChangeReason.Refresh:
                        // An equal item already present is overwritten where it stands; otherwise
                        // the item goes to the end, so positions given in the change are ignored.
                        // Example: [a, b] with AddRange [b, c] gives [a, b, c].
                        AddOrReplace(updatedItems, change.Item.Current);
                        break;

                    case ListChangeReason.Remove:
                        // Only the first equal item is removed, and no match does nothing.
                        Remove(updatedItems, change.Item.Current);
                        break;

                    case ListChangeReason.AddRange:
                        foreach (T addedItem in change.Range)
                        {
                            AddOrReplace(updatedItems, addedItem);
                        }
                        break;

                    case ListChangeReason.RemoveRange:
                        foreach (T removedItem in change.Range)
                        {
                            Remove(updatedItems, removedItem);
                        }
                        break;
                }
            }

            return new ObservableCollection<T>(updatedItems);
        }

        private static void AddOrReplace<T>(IList<T> items, T item)
        {
            int index = IndexOf(items, item);
            if (index < 0)
            {
                items.Add(item);
                return;
            }

            items[index] = item;
        }

        private static void Remove<T>(IList<T> items, T item)
        {
            int index = IndexOf(items, item);
            if (index >= 0)
            {
                items.RemoveAt(index);
            }
        }

        /// <summary>
        /// Linear scan with the default equality comparer. It returns the first match, or -1 when
        /// there is none.
        /// </summary>
        private static int IndexOf<T>(IList<T> items, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < items.Count; i++)
            {
                if (comparer.Equals(items[i], item))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
