using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Resources
{
    /// <summary>
    /// Cached resource dictionary, which is loading once, and then gets all data from memory.
    /// </summary>
    public sealed class CachedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Cached dictionaries dictionary.
        /// </summary>
        internal static readonly Dictionary<string, ResourceDictionary> Cache = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// The cache key is only the lowercased file name, so files with the same name in different
        /// folders share one entry.
        /// </summary>
        private Uri source;
        private AdvancedResourceDictionary owner;

        /// <inheritdoc />
        public new Uri Source
        {
            get => this.source;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.source = value;
                // Loading happens once both Source and owner are set, in whichever order they are
                // assigned. Setting Source again merges again.
                this.AddResourceDictionaryToOwnerIfRequired();
            }
        }

        /// <summary>
        /// Sets cached resource dictionary owner.
        /// </summary>
        /// <param name="advancedResourceDictionary">Parent resource dictionary.</param>
        internal void SetOwner(AdvancedResourceDictionary advancedResourceDictionary)
        {
            // The owner can be set only once.
            if (this.owner != null)
            {
                throw new InvalidOperationException();
            }

            this.owner = advancedResourceDictionary ?? throw new ArgumentNullException("advancedResourceDictionary");
            this.AddResourceDictionaryToOwnerIfRequired();
        }

        /// <summary>
        /// Resets resource dictionary cache.
        /// </summary>
        internal void Reset()
        {
            // This clears the static cache shared by all instances, the same as ResetCache.
            Cache.Clear();
        }

        /// <summary>
        /// Resets resource dictionary cache.
        /// </summary>
        public static void ResetCache()
        {
            Cache.Clear();
        }

        /// <summary>
        /// Gets the resource dictionary name.
        /// </summary>
        /// <param name="source">Resource item source.</param>
        /// <returns>Resource dictionary name.</returns>
        private static string GetResourceDictionaryName(Uri source)
        {
            // For example, "/Ui/Styles/Buttons.xaml" gives "buttons.xaml".
            return source.OriginalString.Split('\\', '/').Last().ToLowerInvariant();
        }
    
        /// <summary>
        /// Adds resource dictionary to <see cref="owner"/>.
        /// </summary>
        private void AddResourceDictionaryToOwnerIfRequired()
        {
            if (this.source == null || this.owner == null)
            {
                return;
            }

            string containerName = GetResourceDictionaryName(this.source);

            // A cache hit merges the same ResourceDictionary instance into every owner that uses
            // that name.
            if (Cache.TryGetValue(containerName, out ResourceDictionary resourceDictionary))
            {
                this.owner.AddResourceDictionary(resourceDictionary);
                return;
            }

            Uri uri;
            if (this.source.IsAbsoluteUri)
            {
                // An absolute URI is reduced to its local path and loaded as a relative component
                // URI.
                uri = new Uri(this.source.LocalPath, UriKind.Relative);
            }
            else
            {
                // A relative source is resolved by replacing the base file name inside the
                // lowercased base path. For example, base "/asm;component/ui/window.xaml" with
                // source "Styles/Buttons.xaml" gives "/asm;component/ui/Styles/Buttons.xaml".
                Uri uriContext = ((System.Windows.Markup.IUriContext)this).BaseUri;
                var assemblyPath = GetResourceDictionaryName(uriContext);
                uri = new Uri(uriContext.LocalPath.ToLowerInvariant().Replace(assemblyPath, this.source.OriginalString), UriKind.Relative);
            }

            // XAML is loaded only on a cache miss. It is cached before being merged, so later
            // instances with the same name reuse it.
            resourceDictionary = (ResourceDictionary)Application.LoadComponent(uri);
            Cache.Add(containerName, resourceDictionary);
            this.owner.AddResourceDictionary(resourceDictionary);
        }
    }
}
