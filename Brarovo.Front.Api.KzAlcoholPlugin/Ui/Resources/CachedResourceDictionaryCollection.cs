using System.Collections.ObjectModel;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Resources
{
    /// <summary>
    /// <see cref="CachedResourceDictionary"/> collection.
    /// </summary>
    public sealed class CachedResourceDictionaryCollection : ObservableCollection<CachedResourceDictionary>
    {
    }
}
