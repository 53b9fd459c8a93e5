/*
 * Code-behind for the TelemetrySettingsView user control; its constructor only loads the compiled
 * XAML.
 */
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls
{
    public partial class TelemetrySettingsView : UserControl
    {
        public TelemetrySettingsView()
        {
            InitializeComponent();
        }
    }
}
