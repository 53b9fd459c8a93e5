/*
 * Exposes a close command and a command that shows the nomenclature settings.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

internal interface IPluginSettingsViewModel
{
    ICommand CloseCommand { get; }
    ICommand ShowNomenclatureSettingsCommand { get; }
}
