/*
 * Code-behind for the TnVedCodesEditorView user control; its constructor only loads the compiled
 * XAML.
 */
using System.Windows.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls
{
    public partial class TnVedCodesEditorView : UserControl
    {
        public TnVedCodesEditorView()
        {
            InitializeComponent();
        }
    }
}
