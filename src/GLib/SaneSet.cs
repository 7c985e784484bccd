/*
 * HashSet with bulk add and remove methods that report whether the set changed.
 */
using System.Collections.Generic;

namespace GLib
{
    public class SaneSet<T> : HashSet<T>
    {
        public SaneSet() : base() { }

        public SaneSet(IEnumerable<T> collection) : base(collection) { }

        public bool AddAll(ICollection<T> other)
        {
            var changed = false;
            foreach (var t in other)
            {
                // The non-short-circuit |= still calls Add for every element; the result is true
                // if at least one element was new.
                changed |= Add(t);
            }
            return changed;
        }

        public bool RemoveAll(ICollection<T> other)
        {
            var changed = false;
            foreach (var t in other)
            {
                changed |= Remove(t);
            }
            return changed;
        }

    }
}
