using System;
using System.IO.Packaging;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Resources.Theme
{
    /// <summary>
    /// Holds the theme dictionary that the plugin window's markup merges. The window applies it
    /// before InitializeComponent and clears it on close, so every window loads its own copy on its
    /// own UI thread.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Null until a theme is applied, and again after Clear or a failed load.
        /// </summary>
        public static AdvancedResourceDictionary Current { get; private set; }

        public static void ApplyTheme(string themeName, ILog logger)
        {
            try
            {
                // Reading the scheme registers "pack:" with Uri before the theme address is built.
                var themeUri = new Uri($"{PackUriHelper.UriSchemePack}://application:,,,/{typeof(ThemeManager).Assembly.GetName().Name};component/Ui/Resources/Theme/{themeName}.xaml");

                var theme = new AdvancedResourceDictionary();
                theme.MergedDictionaries.Add(new CachedResourceDictionary { Source = themeUri });
                Current = theme;
            }
            catch (Exception exception)
            {
                Current = null;
                logger.Error($"Failed to apply theme \"{themeName}\".", exception);
            }
        }

        public static void Clear()
        {
            Current = null;
        }
    }
}
