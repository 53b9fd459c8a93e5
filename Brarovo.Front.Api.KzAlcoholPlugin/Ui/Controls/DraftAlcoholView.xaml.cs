/*
 * Code-behind for the DraftAlcoholView user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls
{
    public partial class DraftAlcoholView : UserControl
    {
        public DraftAlcoholView()
        {
            InitializeComponent();
        }
    }
}
