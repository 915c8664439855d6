/*
 * SyncList keeps Sync entries in a list for ordered, index-based access, and also maps each
 * non-empty ContactID to its entry for lookup by ID. Add and RemoveAt keep the two in step. Sort
 * reorders only the list, which leaves the map valid because the map holds references, not
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WifiSync.Data
{
    public class SyncList : IEnumerable<Sync>
    {
        /// <summary>
        /// ContactID must not be null, since its Length is read; a non-empty ContactID already in
        /// the map makes Dictionary.Add throw ArgumentException. The map key is taken now, so
        /// changing ContactID later does not re-key the entry.
        /// </summary>
        public void Add(Sync sync)
        {
            this.list.Add(sync);
            if (0 < sync.ContactID.Length)
            {
                this.map.Add(sync.ContactID, sync);
            }
        }

        /// <summary>
        /// Removing shifts every later index down by one, so a loop that removes by index must
        /// adjust its counter.
        /// </summary>
        public void RemoveAt(int i)
        {
            Sync sync = this.list[i];
            this.list.RemoveAt(i);
            if (0 < sync.ContactID.Length)
            {
                this.map.Remove(sync.ContactID);
            }
        }

        public Sync this[int i]
        {
            get
            {
                return this.list[i];
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the ID is absent, so check with HasContactID first.
        /// Entries with an empty ContactID are never in the map and are reachable only by index or
        /// enumeration.
        /// </summary>
        public Sync this[string contactID]
        {
            get
            {
                return this.map[contactID];
            }
        }

        public bool HasContactID(string contactID)
        {
            return this.map.ContainsKey(contactID);
        }

        public int Size
        { 
            get 
            { 
                return this.list.Count; 
            } 
        }

        public IEnumerator<Sync> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        /// <summary>
        /// Orders entries by the numeric value of SyncOperation, with UpdateA ranked as AddA and
        /// UpdateB as AddB, so each update sorts together with the matching add. List.Sort is not
        /// stable, so the relative order of equal entries is not kept.
        /// </summary>
        public void Sort()
        {
            this.list.Sort(delegate(Sync left, Sync right)
            {
                int nLeft = (int)left.SyncOperation;
                if (nLeft == (int)SyncOperation.UpdateB)
                {
                    nLeft = (int)SyncOperation.AddB;
                }
                if (nLeft == (int)SyncOperation.UpdateA)
                {
                    nLeft = (int)SyncOperation.AddA;
                }

                int nRight = (int)right.SyncOperation;
                if (nRight == (int)SyncOperation.UpdateB)
                {
                    nRight = (int)SyncOperation.AddB;
                }
                if (nRight == (int)SyncOperation.UpdateA)
                {
                    nRight = (int)SyncOperation.AddA;
                }

                if (nLeft < nRight)
                {
                    return -1;
                }
                else if (nLeft > nRight)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            );
        }

        private List<Sync> list = new List<Sync>();
        private Dictionary<string, Sync> map = new Dictionary<string, Sync>();
    }
}
