namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

/// <summary>
/// The screen a plugin window starts on. Settings is the default value.
/// </summary>
internal enum PluginScreen
{
    Settings = 0,
    OpenContainer = 1
}
