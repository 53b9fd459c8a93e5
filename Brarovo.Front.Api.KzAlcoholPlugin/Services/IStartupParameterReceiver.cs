namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

/// <summary>
/// A window that takes the parameter it was opened with from WindowFactory.
/// </summary>
internal interface IStartupParameterReceiver
{
    void ApplyStartupParameter(object parameter);
}
