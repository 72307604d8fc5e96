/*
 * Wraps a list of exceptions in a single exception, so that several failures can be thrown
 * together and then read back as a list. Reads and enumeration go to the held list. Each member
 * treats a missing list as empty. Insert, RemoveAt, Remove and the indexer setter throw
 * NotSupportedException, and IsReadOnly reports true. Add and Clear still change the contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Core
{
    [Serializable]
    public sealed class ReadOnlyExceptionCollection : Exception, IList<Exception>
    {
        private List<Exception> exceptions;

        public ReadOnlyExceptionCollection() : base()
        {
        }


        /// <summary>
        /// Keeps the given list itself rather than a copy, so later changes the caller makes to
        /// that list show here; a null list acts as empty.
        /// </summary>
        public ReadOnlyExceptionCollection(List<Exception> exceptions)
            : base()
        {
            this.exceptions = exceptions;
        }

        #region IList<Exception> Members

        public int IndexOf(Exception item)
        {
            if (exceptions == null) return -1;
            return exceptions.IndexOf(item);
        }

        public void Insert(int index, Exception item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public Exception this[int index]
        {
            get
            {
                // With no list every index is out of range, so this throws the same exception type
                // a List throws for a bad index.
                if (exceptions == null)
                    throw new ArgumentOutOfRangeException();
                return exceptions[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region ICollection<Exception> Members

        /// <summary>
        /// Creates the list on first use, so an instance made with the parameterless constructor
        /// can collect items one at a time.
        /// </summary>
        public void Add(Exception item)
        {
            if (exceptions == null)
                exceptions = new List<Exception>();
            exceptions.Add(item);
        }

        public void Clear()
        {
            if (exceptions != null)
            {
                exceptions.Clear();
            }
        }

        public bool Contains(Exception item)
        {
            if (exceptions == null) return false;
            return exceptions.Contains(item);
        }

        public void CopyTo(Exception[] array, int arrayIndex)
        {
            // With no list there is nothing to copy, so the array is left untouched and no bounds
            // are checked.
            if (exceptions == null)
                return;
            exceptions.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                // With no list Count is 0, so code that loops up to Count sees no items.
                if (exceptions == null) return 0;
                return exceptions.Count;
            }
        }

        public bool IsReadOnly
        {
            get {  return true; }
        }

        public bool Remove(Exception item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<Exception> Members

        public IEnumerator<Exception> GetEnumerator()
        {
            // With no list this returns an empty enumerator, so a foreach over an empty
            // instance yields nothing.
            if (exceptions == null) return new List<Exception>().GetEnumerator();
            return ((IList<Exception>)exceptions).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (exceptions == null) return new List<Exception>().GetEnumerator();
            return ((System.Collections.IList)exceptions).GetEnumerator();
        }

        #endregion
    }
}
