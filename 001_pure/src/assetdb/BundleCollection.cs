/*
 * Set of the bundles one asset needs, with a lock that pins them. Lock calls Use on each bundle
 * once, and Unlock releases them and empties the set. While locked the set refuses additions. Load
 * and Read each wrap the set in a fresh BundleCollectionLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure.utils.task;

namespace pure.assetdb
{
    public class BundleCollection : ICollection<Asset_Bundle>
    {
        private readonly HashSet<Asset_Bundle> _bundles = new HashSet<Asset_Bundle>();

        private bool _used;

        public int Count => _bundles.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// A second Lock without an Unlock in between does nothing, so each bundle's count rises by
        /// one per lock cycle.
        /// </summary>
        public void Lock()
        {
            if (_used) return;
            _used = true;

            foreach (var bundle in _bundles)
            {
                bundle.Use();
            }
        }

        /// <summary>
        /// Always clears the set, even when it was never locked, so it can reset a collection
        /// before refilling.
        /// </summary>
        public void Unlock()
        {
            if (_used)
            {
                _used = false;

                foreach (var bundle in _bundles)
                {
                    bundle.Release();
                }
            }

            _bundles.Clear();
        }

        public ICoTask Load()
        {
            return new BundleCollectionLoader(this).Load();
        }

        public ICoTask Read()
        {
            return new BundleCollectionLoader(this).Read();
        }

        #region ICollection<Asset_Bundle>

        public IEnumerator<Asset_Bundle> GetEnumerator()
        {
            return _bundles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Explicit interface member, so filling goes through ICollection, as FindRelatedBundleData
        /// does. Throws once the collection is locked.
        /// </summary>
        void ICollection<Asset_Bundle>.Add(Asset_Bundle item)
        {
            if (_used) throw new Exception("Collection used");

            _bundles.Add(item);
        }

        bool ICollection<Asset_Bundle>.Remove(Asset_Bundle item)
        {
            return _bundles.Remove(item);
        }

        /// <summary>
        /// Clear also releases references when locked, unlike Remove, which drops an item without
        /// calling Release.
        /// </summary>
        void ICollection<Asset_Bundle>.Clear()
        {
            Unlock();
        }

        bool ICollection<Asset_Bundle>.Contains(Asset_Bundle item)
        {
            return _bundles.Contains(item);
        }

        void ICollection<Asset_Bundle>.CopyTo(Asset_Bundle[] array, int arrayIndex)
        {
            _bundles.CopyTo(array, arrayIndex);
        }

        #endregion
    }
}
