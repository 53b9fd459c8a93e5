namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

/// <summary>
/// A screen that holds subscriptions while it is shown.
/// </summary>
internal interface ISubscriber
{
    void Subscribe();
    void Unsubscribe();
}
