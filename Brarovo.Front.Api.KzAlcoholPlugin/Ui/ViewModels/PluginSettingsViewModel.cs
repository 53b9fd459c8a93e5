/*
 * View model for the settings window. It switches the main area between nomenclature and telemetry
 * settings and owns a single popup slot shared by its child view models. The children receive
 * delegates instead of showing popups themselves: keyboard requests open a KeyboardViewModel, and
 * each request for the TN VED codes editor builds a new one from the factory. Closing either popup
 * sets PopupContent back to null.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    internal sealed partial class PluginSettingsViewModel : BaseViewModel, IPluginSettingsViewModel, IDisposable
    {
        private readonly NomenclatureSettingsViewModel nomenclatureSettings;
        private readonly Func<TnVedCodesEditorViewModel> tnVedCodesEditorFactory;

        [ObservableProperty]
        private int selectedTabIndex;

        [ObservableProperty]
        private INotifyPropertyChanged commonSettingsViewModel;

        [ObservableProperty]
        private object popupContent;

        public DraftAlcoholViewModel DraftAlcoholViewModel { get; }
        public TelemetrySettingsViewModel TelemetrySettingsViewModel { get; }
        public string Title { get; } = PluginResources.PluginName;

        ICommand IPluginSettingsViewModel.CloseCommand => CloseCommand;
        ICommand IPluginSettingsViewModel.ShowNomenclatureSettingsCommand => ShowNomenclatureSettingsCommand;

        public PluginSettingsViewModel(
            NomenclatureSettingsViewModel nomenclatureSettings,
            DraftAlcoholViewModel draftAlcohol,
            TelemetrySettingsViewModel telemetrySettings,
            Func<TnVedCodesEditorViewModel> tnVedCodesEditorFactory)
        {
            this.nomenclatureSettings = nomenclatureSettings;
            this.tnVedCodesEditorFactory = tnVedCodesEditorFactory;

            DraftAlcoholViewModel = draftAlcohol;
            TelemetrySettingsViewModel = telemetrySettings;

            // Sets the backing field, so the nomenclature settings are shown first without raising
            // a change notification during construction.
            commonSettingsViewModel = nomenclatureSettings;

            // All children share one popup slot, so a new request replaces any popup that is
            // already open.
            nomenclatureSettings.ShowKeyboardRequested = ShowSearchKeyboard;
            nomenclatureSettings.ShowTnVedCodesEditorRequested = ShowTnVedCodesEditor;
            draftAlcohol.ShowKeyboardRequested = ShowSearchKeyboard;
            telemetrySettings.ShowKeyboardRequested = ShowSearchKeyboard;
        }

        [RelayCommand]
        private void ShowNomenclatureSettings()
        {
            CommonSettingsViewModel = nomenclatureSettings;
        }

        [RelayCommand]
        private void ShowTelemetrySettings()
        {
            CommonSettingsViewModel = TelemetrySettingsViewModel;
        }

        private void ShowSearchKeyboard(string initialText, Action<string> onResult)
        {
            // A null result, meaning cancel, closes the popup without calling onResult.
            PopupContent = new KeyboardViewModel(initialText, (result) =>
            {
                PopupContent = null;
                if (result != null)
                {
                    onResult(result);
                }
            });
        }

        private void ShowTnVedCodesEditor()
        {
            // Each opening gets a new editor from the factory. Its close callback clears the popup
            // slot.
            var editor = tnVedCodesEditorFactory();
            editor.CloseRequested = () => PopupContent = null;
            PopupContent = editor;
        }

        public void Dispose()
        {
            // Only the nomenclature settings are disposed here; the draft and telemetry view
            // models are not.
            nomenclatureSettings.Dispose();
        }
    }
}
