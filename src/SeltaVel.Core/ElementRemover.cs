using System;
using System.Collections.Generic;

namespace SeltaVel.Core
{
    /// <summary>
    /// Removes elements from lists in place.
    /// </summary>
    public static class ElementRemover
    {
        /// <summary>
        /// Removes the invalid elements, keeping the order of the rest, then calls onRemoved for
        /// each removed one.
        /// </summary>
        public static void RemoveInvalidElements<T>(List<T> list, Action<T> onRemoved = null) where T : IValid
        {
            List<T> removed = onRemoved == null ? null : new List<T>();
            list.RemoveAll(item =>
            {
                if (item.IsValid)
                    return false;
                removed?.Add(item);
                return true;
            });

            if (removed != null)
            {
                foreach (T item in removed)
                    onRemoved(item);
            }
        }

        /// <summary>
        /// Keeps only the elements for which keep is true, in their order.
        /// </summary>
        public static void RemoveInvalidElements<T>(Func<T, bool> keep, List<T> list)
        {
            list.RemoveAll(item => !keep(item));
        }
    }

    /// <summary>
    /// Finds invalid elements in any collection.
    /// </summary>
    public static class ElementRemoverIValid<T> where T : IValid
    {
        /// <summary>
        /// Calls onInvalid for each invalid element. The elements are gathered first, so the
        /// callback may remove them from the collection being scanned.
        /// </summary>
        public static void CallOnInvalidElements(IEnumerable<T> collection, Action<T> onInvalid)
        {
            List<T> invalid = new List<T>();
            foreach (T item in collection)
            {
                if (!item.IsValid)
                    invalid.Add(item);
            }

            foreach (T item in invalid)
                onInvalid(item);
        }

        /// <summary>
        /// Removes the invalid elements from the collection, calling onRemoved, when given, after
        /// each removal.
        /// </summary>
        public static void RemoveInvalidElements(ICollection<T> collection, Action<T> onRemoved)
        {
            CallOnInvalidElements(collection, item =>
            {
                collection.Remove(item);
                onRemoved?.Invoke(item);
            });
        }
    }
}
