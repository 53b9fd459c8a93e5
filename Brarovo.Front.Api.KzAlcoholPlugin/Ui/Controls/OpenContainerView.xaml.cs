/*
 * Code-behind for the OpenContainerView user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls
{
    public partial class OpenContainerView : UserControl
    {
        public OpenContainerView()
        {
            InitializeComponent();
        }
    }
}
