/*
 * Shows a plugin window modally on its own UI thread, owned by the host application's main window.
 * Show finds the host process and starts an STA background thread whose EntryPoint creates and
 * shows the window. Meanwhile the calling thread stays inside a nested dispatcher frame until that
 * thread signals it is done. Failures while creating or showing the window are logged and surfaced
 * to the user as an error notification; they are not thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class WindowManager
    {
        private readonly IWindowFactory windowFactory;
        private readonly IPluginContextAdapter pluginContext;
        private readonly ILog logger;
        /// <summary>
        /// Process name used to find the window that will own plugin windows.
        /// </summary>
        private const string IikoFrontNetProcessName = "iikoFront.Net";

        public WindowManager(IWindowFactory windowFactory, IPluginContextAdapter pluginContext, ILog logger)
        {
            this.windowFactory = windowFactory;
            this.pluginContext = pluginContext;
            this.logger = logger;
        }

        public void Show<T>(object startupParameter = null) where T : Window
        {
            IntPtr? iikoFrontWindow = FindIikoFrontWindow();
            // Nothing is shown when no host process or more than one was found; the reason has
            // already been logged.
            if (!iikoFrontWindow.HasValue)
            {
                logger.Warn("Cannot show window: " + PluginResources.WindowManager_BraratroFrontWindowNotFound);
                return;
            }

            Dispatcher callingDispatcher = Dispatcher.CurrentDispatcher;
            DispatcherFrame frame = new DispatcherFrame();

            Thread windowThread = new Thread(() =>
            {
                try
                {
                    EntryPoint(iikoFrontWindow.Value, typeof(T), startupParameter);
                }
                finally
                {
                    // Posted to the caller's dispatcher from finally, so the nested frame ends
                    // even when EntryPoint throws. The lambda sets Continue to false and returns
                    // that value.
                    callingDispatcher.BeginInvoke(new Func<bool>(() => frame.Continue = false));
                }
            })
            {
                // A background thread does not keep the process alive if the host exits while the
                // window is open.
                IsBackground = true,
            };
            // WPF windows require a single-threaded apartment thread.
            windowThread.SetApartmentState(ApartmentState.STA);

            windowThread.Start();

            // This stops caller-thread from further execution
            Dispatcher.PushFrame(frame);

            // This stops function until EntryPoint executed
            windowThread.Join();
        }

        private void EntryPoint(IntPtr iikoFrontWindow, Type windowType, object startupParameter)
        {
            // Attached to the new thread's own dispatcher, so only exceptions raised on this
            // window thread are logged here.
            Dispatcher.CurrentDispatcher.UnhandledException += (_, e) =>
            {
                this.logger.Error($"Unhandled exception in the UI thread", e.Exception);
            };

            try
            {
                Window window = windowFactory.CreateWindow(windowType, iikoFrontWindow, startupParameter);
                // ShowDialog blocks this thread and runs its message loop until the window closes.
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.Message, ex);
                // The user sees the inner exception's message when there is one, otherwise the
                // outer one.
                pluginContext.AddErrorMessage(ex.InnerException?.Message ?? ex.Message, PluginResources.PluginName);
            }
            
            // Shuts down this thread's dispatcher once the window has closed or failed, so the
            // thread can finish and the Join in Show returns.
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        private IntPtr? FindIikoFrontWindow()
        {
            Process[] processes = Process.GetProcessesByName(IikoFrontNetProcessName);

            if (processes.Length == 0)
            {
                logger.Warn(PluginResources.WindowManager_BraratroFrontProcessZero);
                return null;
            }

            if (processes.Length > 1)
            {
                logger.WarnFormat(PluginResources.WindowManager_BraratroFrontProcessMany, processes.Length);
                return null;
            }

            // Only the single matching process is used. Its MainWindowHandle is IntPtr.Zero when
            // that process has no main window.
            return processes[0].MainWindowHandle;
        }
    }
}
