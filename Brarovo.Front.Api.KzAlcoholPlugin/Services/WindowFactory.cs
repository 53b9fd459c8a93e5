/*
 * Creates plugin windows through dependency injection and prepares them to be shown over the host
 * window. The requested type is resolved from the service provider and must be a Window. The
 * window then gets the native owner handle, a close action for its BaseViewModel and the startup
 * parameter, and is returned without being shown.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class WindowFactory : IWindowFactory
    {
        private readonly IServiceProvider serviceProvider;

        public WindowFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public Window CreateWindow(Type windowType, IntPtr owner, object startupParameter = null)
        {
            // GetRequiredService throws for an unregistered type; a registered type that is not a
            // Window gets this explicit error instead.
            if (!(serviceProvider.GetRequiredService(windowType) is Window window))
            {
                throw new InvalidOperationException(string.Format(PluginResources.WindowManager_InvalidWindowType, windowType.FullName));
            }

            WindowInteropHelper windowHelper = new WindowInteropHelper(window);
            // Setting the native owner keeps the window above the host window it belongs to.
            windowHelper.Owner = owner;

            if (window.DataContext is BaseViewModel viewModel)
            {
                viewModel.SetCloseBaseWindowAction(window.Close);
            }

            if (window is IStartupParameterReceiver startupParameterReceiver)
            {
                // Called even when startupParameter is null.
                startupParameterReceiver.ApplyStartupParameter(startupParameter);
            }

            return window;
        }
    }
}
