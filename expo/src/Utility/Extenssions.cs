using System.Collections.Generic;

namespace expo.Utility
{
    /// <summary>
    /// ForEach helpers that do nothing for a null list and skip a null action.
    /// </summary>
    public static class Extenssions
    {
        /// <summary>
        /// Fors the each.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <param name="action">The action.</param>
        public static void ForEach<T>(this List<T> list, System.Action<T> action)
        {
            if (list == null) return;
            foreach (T item in list)
            {
                if (action != null)
                    action(item);
            }
        }
        /// <summary>
        /// Fors the each.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <param name="action">The action.</param>
        public static void ForEach<T>(this IEnumerable<T> list, System.Action<T> action)
        {
            if (list == null) return;
            foreach (T item in list)
            {
                if (action != null)
                    action(item);
            }
        }
    }
}
