/*
 * Code-behind for the PluginSettingsView user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls
{
    public partial class PluginSettingsView : UserControl
    {
        public PluginSettingsView()
        {
            InitializeComponent();
        }
    }
}
