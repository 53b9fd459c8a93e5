/*
 * Code-behind for the NomenclatureSettingsView user control; its constructor only loads the
 * compiled XAML.
 */
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls
{
    public partial class NomenclatureSettingsView : UserControl
    {
        public NomenclatureSettingsView()
        {
            InitializeComponent();
        }
    }
}
