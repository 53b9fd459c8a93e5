using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    /// <summary>
    /// View-model for the plugin settings window navigation host.
    /// </summary>
    internal sealed partial class PluginWindowViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The top of the stack is always the screen shown in CurrentViewModel. The bottom entry is
        /// the screen passed to Start.
        /// </summary>
        private readonly Stack<BaseViewModel> navigationStack = new Stack<BaseViewModel>();
        private readonly PluginSettingsViewModel settingsViewModel;
        private readonly OpenContainerViewModel openContainerViewModel;

        [ObservableProperty]
        private BaseViewModel currentViewModel;

        /// <summary>
        /// Initializes plugin window view-model.
        /// </summary>
        /// <param name="settingsViewModel">Settings view-model.</param>
        /// <param name="openContainerViewModel">Open container view-model.</param>
        public PluginWindowViewModel(
            PluginSettingsViewModel settingsViewModel,
            OpenContainerViewModel openContainerViewModel)
        {
            this.settingsViewModel = settingsViewModel;
            this.openContainerViewModel = openContainerViewModel;
            // The open container screen is given the window's back handler, so its own back
            // request pops the stack or closes the window.
            this.openContainerViewModel.NavigateBackRequested = GoBack;
            // The settings screen's own Close closes the window through the window's close action.
            this.settingsViewModel.SetCloseBaseWindowAction(() => this.CloseCommand.Execute(null));
        }

        /// <summary>
        /// Starts navigation with specified initial screen.
        /// </summary>
        /// <param name="screen">Initial screen.</param>
        public void Start(PluginScreen screen)
        {
            // Clearing first means reopening the window starts with one entry, so back never
            // returns to screens from an earlier session.
            this.navigationStack.Clear();

            BaseViewModel initialViewModel = screen == PluginScreen.OpenContainer
                                               ? this.openContainerViewModel
                                               : this.settingsViewModel;

            this.navigationStack.Push(initialViewModel);
            this.CurrentViewModel = initialViewModel;
        }

        /// <summary>
        /// Navigates to open container screen.
        /// </summary>
        [RelayCommand]
        private void NavigateToOpenContainer()
        {
            this.navigationStack.Push(this.openContainerViewModel);
            this.CurrentViewModel = this.openContainerViewModel;
        }

        /// <summary>
        /// Navigates back to the previous screen or closes the window when on the first screen.
        /// </summary>
        [RelayCommand]
        private void GoBack()
        {
            // Pop only while another screen remains below. With a single entry, back closes the
            // window, so the stack never empties and Peek never throws.
            if (this.navigationStack.Count > 1)
            {
                // The screen leaving the stack drops its subscriptions. The same instance is
                // pushed again on the next visit.
                if (this.navigationStack.Pop() is ISubscriber subscriber)
                {
                    subscriber.Unsubscribe();
                }

                this.CurrentViewModel = this.navigationStack.Peek();
            }
            else
            {
                this.CloseCommand.Execute(null);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Both child view-models are disposed together with the window view-model.
            this.settingsViewModel.Dispose();
            this.openContainerViewModel.Dispose();
        }
    }
}
