#region Using System
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
#endregion

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Observable Collection that allows for adding and removing ranges.
    /// 
    /// Taken from http://msdn.microsoft.com/en-us/library/ms748365.aspx and is based upon 
    /// the main poster's comments within that post.
    /// 
    /// </summary>
    /// <typeparam name="T">Generic object type that is not bound by any constraints.</typeparam>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection() : base() { }
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Adds every item, then raises a single Add notification instead of one per item.
        /// </summary>
        public void AddRange(IList<T> collection)
        {
            if (collection == null)
            {
                throw new System.ArgumentNullException(@"collection");
            }

            foreach(T item in collection)
            {
                // Writing to Items bypasses the per-item change events and the reentrancy check;
                // only the single event below is raised.
                Items.Add(item);
            }
            // The start index is always 0, whatever the real position. The item list is also
            // passed even when it holds several items, which some WPF views reject with a
            // range-action error.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, collection, 0));
        }

        public void RemoveRange(IList<T> collection)
        {
            if (collection == null)
            {
                throw new System.ArgumentNullException(@"collection");
            }

            foreach (T item in collection)
            {
                // Each item's first occurrence is removed; items not present are skipped silently.
                // They are still listed in the event below.
                Items.Remove(item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, collection, 0));
        }
   }
}
