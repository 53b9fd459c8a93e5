using System;
using System.Collections.Specialized;
using System.Windows;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Resources
{
    /// <summary>
    /// Resource dictionary that sets ownership for cached resource dictionaries added to it.
    /// </summary>
    public sealed class AdvancedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// This property hides the base MergedDictionaries. Cached entries are tracked here, while
        /// their loaded content goes into base.MergedDictionaries, which WPF lookup uses.
        /// </summary>
        private CachedResourceDictionaryCollection cachedDictionaries;

        /// <summary>
        /// Initializes advanced resource dictionary.
        /// </summary>
        public AdvancedResourceDictionary()
        {
            // The collection is created here so that items added from XAML raise CollectionChanged
            // and receive this owner.
            this.MergedDictionaries = new CachedResourceDictionaryCollection();
        }

        /// <summary>
        /// Gets or sets cached resource dictionaries collection.
        /// </summary>
        public CachedResourceDictionaryCollection MergedDictionaries
        {
            get => this.cachedDictionaries;
            set
            {
                // Reassigning the same collection must not subscribe the handler twice.
                if (value == this.cachedDictionaries)
                {
                    return;
                }

                // Detach from the old collection so its later additions no longer get this owner.
                if (this.cachedDictionaries != null)
                {
                    this.cachedDictionaries.CollectionChanged -= this.CachedDictionariesCollectionChanged;
                }

                this.cachedDictionaries = value;

                if (this.cachedDictionaries != null)
                {
                    this.cachedDictionaries.CollectionChanged += this.CachedDictionariesCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Adds already loaded resource dictionary without triggering cache update.
        /// </summary>
        /// <param name="resourceDictionary">Resource dictionary to add.</param>
        internal void AddResourceDictionary(ResourceDictionary resourceDictionary)
        {
            if (resourceDictionary == null) throw new ArgumentNullException("resourceDictionary");
            base.MergedDictionaries.Add(resourceDictionary);
        }

        private void CachedDictionariesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset notifications carry no new items. Removed entries keep their owner,
            // and their content stays merged in the base collection.
            if (e.NewItems == null)
            {
                return;
            }

            // Every item must be a CachedResourceDictionary. SetOwner throws if the item already
            // has an owner, so one instance cannot be added to two owners.
            foreach (object item in e.NewItems)
            {
                ((CachedResourceDictionary)item).SetOwner(this);
            }
        }

        /// <summary>
        /// Resets cached resource dictionaries cache.
        /// </summary>
        public void ResetCache()
        {
            // Each Reset clears the same static cache. Dictionaries already merged stay in
            // base.MergedDictionaries.
            foreach (var resourceDictionary in this.cachedDictionaries)
            {
                resourceDictionary.Reset();
            }
        }
    }
}
