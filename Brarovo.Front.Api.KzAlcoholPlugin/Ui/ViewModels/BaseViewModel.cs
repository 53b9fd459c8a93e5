/*
 * Base for plugin view models: the owning window hands in a close callback, which the generated
 * CloseCommand invokes.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    internal abstract partial class BaseViewModel : ObservableObject
    {
        protected Action? CloseBaseWindowAction;

        public void SetCloseBaseWindowAction(Action closeWindowAction)
        {
            CloseBaseWindowAction = closeWindowAction;
        }

        [RelayCommand]
        private void Close()
        {
            // Does nothing if no callback has been set yet.
            CloseBaseWindowAction?.Invoke();
        }
    }
}
