#region Using System
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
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
        /// Adds every item, then raises a single Reset notification instead of one per item.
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
                // only the notifications below are raised.
                Items.Add(item);
            }
            // A single Reset is raised, which every WPF view accepts whatever the positions.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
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
                // A single Reset is raised below.
                Items.Remove(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
   }
}
