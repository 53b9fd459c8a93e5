using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    /// <summary>
    /// View-model for the telemetry collector settings section.
    /// </summary>
    internal sealed partial class TelemetrySettingsViewModel : ObservableObject
    {
        private readonly IPluginSettingsStore settingsStore;
        private readonly ITelemetryService telemetryService;
        private readonly IPluginContextAdapter pluginContext;
        private readonly ILog logger;

        /// <summary>
        /// These initial values stay on screen until Initialize loads the stored ones, and they
        /// remain if loading fails.
        /// </summary>
        [ObservableProperty]
        private string collectorUrl = "https://telemetry.example";

        [ObservableProperty]
        private bool collectMetrics = TelemetrySettings.DefaultCollectMetrics;

        [ObservableProperty]
        private int exportIntervalMinutes = TelemetrySettings.DefaultExportIntervalMinutes;

        /// <summary>
        /// Raised when a keyboard overlay should be shown with the specified initial text;
        /// the action receives the entered text or null when editing is cancelled.
        /// </summary>
        public Action<string, Action<string>> ShowKeyboardRequested { get; set; }

        /// <summary>
        /// Initializes telemetry settings view-model.
        /// </summary>
        /// <param name="settingsStore">Plugin settings store.</param>
        /// <param name="telemetryService">Telemetry service.</param>
        /// <param name="pluginContext">Plugin context adapter.</param>
        /// <param name="logger">Logger instance.</param>
        public TelemetrySettingsViewModel(
            IPluginSettingsStore settingsStore,
            ITelemetryService telemetryService,
            IPluginContextAdapter pluginContext,
            ILog logger)
        {
            this.settingsStore = settingsStore;
            this.telemetryService = telemetryService;
            this.pluginContext = pluginContext;
            this.logger = logger;
        }

        /// <summary>
        /// Loads telemetry settings when the view is opened.
        /// </summary>
        [RelayCommand]
        private void Initialize()
        {
            // A load failure is only logged. Fields not yet assigned keep their current values.
            try
            {
                this.logger.Info("Telemetry settings initialization started.");

                PluginSettings settings = this.settingsStore.Load();
                this.CollectorUrl = settings.TelemetryCollectorUrl;
                this.CollectMetrics = settings.TelemetryCollectMetrics;
                this.ExportIntervalMinutes = settings.TelemetryExportIntervalMinutes;
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during telemetry settings initialization.", ex);
            }
        }

        /// <summary>
        /// Opens keyboard overlay to edit the collector URL.
        /// </summary>
        [RelayCommand]
        private void EditCollectorUrl()
        {
            try
            {
                // With no handler attached, the edit does nothing.
                this.ShowKeyboardRequested?.Invoke(
                    this.CollectorUrl,
                    result =>
                    {
                        // Null means the keyboard was cancelled. Nothing is changed or saved.
                        if (result == null)
                        {
                            return;
                        }

                        // An empty or whitespace URL is rejected with a warning. The previous URL
                        // stays and nothing is saved.
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            this.pluginContext.AddWarningMessage(
                                PluginResources.TelemetryCollectorUrlRequired,
                                PluginResources.PluginName);
                            return;
                        }

                        // Assign the property before saving, because SaveAndApply reads the values
                        // from the properties.
                        this.CollectorUrl = result;
                        this.SaveAndApply();
                    });
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during collector URL editing.", ex);
            }
        }

        /// <summary>
        /// Opens keyboard overlay to edit the export interval.
        /// </summary>
        [RelayCommand]
        private void EditExportInterval()
        {
            try
            {
                this.ShowKeyboardRequested?.Invoke(
                    this.ExportIntervalMinutes.ToString(),
                    result =>
                    {
                        if (result == null)
                        {
                            return;
                        }

                        // Non-numeric text and out-of-range numbers get the same warning, which
                        // shows the bounds IsExportIntervalValid checks.
                        if (!int.TryParse(result, out int intervalMinutes)
                            || !TelemetrySettings.IsExportIntervalValid(intervalMinutes))
                        {
                            this.pluginContext.AddWarningMessage(
                                string.Format(
                                    PluginResources.TelemetryExportIntervalRange,
                                    TelemetrySettings.MinExportIntervalMinutes,
                                    TelemetrySettings.MaxExportIntervalMinutes),
                                PluginResources.PluginName);
                            return;
                        }

                        this.ExportIntervalMinutes = intervalMinutes;
                        this.SaveAndApply();
                    });
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during export interval editing.", ex);
            }
        }

        /// <summary>
        /// Saves telemetry settings and applies them to the telemetry service.
        /// </summary>
        [RelayCommand]
        private void SaveAndApply()
        {
            try
            {
                // All three values are written in one update. A failure is logged here, since the
                // keyboard callbacks that call this run outside their command's try/catch.
                PluginSettings settings = this.settingsStore.Update(s =>
                {
                    s.TelemetryCollectorUrl = this.CollectorUrl;
                    s.TelemetryCollectMetrics = this.CollectMetrics;
                    s.TelemetryExportIntervalMinutes = this.ExportIntervalMinutes;
                });

                // The service is re-initialised with the stored settings on every save, so a new
                // URL, metrics flag or interval takes effect at once.
                this.telemetryService.Initialize(settings);
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during telemetry settings saving.", ex);
            }
        }
    }
}
