/*
 * Registers a bool attached property for ScrollViewer and the static Get and Set accessors that
 * XAML needs in order to use it as an attribute.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Behaviors
{
    /// <summary>
    /// Setting FixScrollBarBug to true on a ScrollViewer attaches SurfaceScrollViewerFixBehavior;
    /// setting it back to false detaches it.
    /// </summary>
    public static class SurfaceScrollViewerFix
    {
        /// <summary>
        /// The default is false and WPF runs the change callback only when the effective value
        /// changes, so setting false on a fresh ScrollViewer calls nothing.
        /// </summary>
        public static readonly DependencyProperty FixScrollBarBugProperty = DependencyProperty.RegisterAttached(
            "FixScrollBarBug",
            typeof(bool),
            typeof(SurfaceScrollViewerFix),
            new PropertyMetadata(false, SurfaceScrollViewerFixBehavior.OnFixScrollBarBugChanged));

        /// <summary>
        /// The property is registered as typeof(bool) with a bool default, so this unboxing cast
        /// always meets a bool.
        /// </summary>
        public static bool GetFixScrollBarBug(ScrollViewer scrollViewer)
        {
            return (bool)scrollViewer.GetValue(FixScrollBarBugProperty);
        }

        public static void SetFixScrollBarBug(ScrollViewer scrollViewer, bool value)
        {
            scrollViewer.SetValue(FixScrollBarBugProperty, value);
        }
    }
}
