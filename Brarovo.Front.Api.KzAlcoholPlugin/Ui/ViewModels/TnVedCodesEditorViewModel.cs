using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    /// <summary>
    /// View-model for editing the list of TN VED nomenclature codes.
    /// </summary>
    internal sealed partial class TnVedCodesEditorViewModel : ObservableObject
    {
        private readonly IPluginSettingsStore settingsStore;
        private readonly IPluginContextAdapter pluginContext;
        private readonly ILog logger;

        /// <summary>
        /// Initializes TN VED codes editor view-model.
        /// </summary>
        /// <param name="settingsStore">Plugin settings store.</param>
        /// <param name="pluginContext">Plugin context adapter.</param>
        /// <param name="logger">Logger instance.</param>
        public TnVedCodesEditorViewModel(
            IPluginSettingsStore settingsStore,
            IPluginContextAdapter pluginContext,
            ILog logger)
        {
            this.settingsStore = settingsStore;
            this.pluginContext = pluginContext;
            this.logger = logger;

            // Codes are read once, at construction. Edits stay in memory until Save, and later
            // changes in the store are not picked up here.
            PluginSettings settings = settingsStore.Load();
            // The codes are copied into a new collection, so add, edit and remove do not touch the
            // loaded settings object.
            this.TnVedCodes = new ObservableCollection<string>(settings.TnVedCodes);
            this.Title = PluginResources.TnVedCodesEditorHeader;
        }

        /// <summary>
        /// Gets the editable collection of TN VED codes.
        /// </summary>
        public ObservableCollection<string> TnVedCodes { get; }

        /// <summary>
        /// View title used by navigation.
        /// </summary>
        public string Title { get; }

        [ObservableProperty]
        private object popupContent;

        /// <summary>
        /// Gets the action that closes the TN VED editor and returns to the settings screen.
        /// </summary>
        public Action CloseRequested { get; set; }

        /// <summary>
        /// Opens keyboard overlay to add a new TN VED code.
        /// </summary>
        [RelayCommand]
        private void AddCode()
        {
            try
            {
                // PopupContent holds the keyboard. The callback clears it first, so the popup
                // closes whether the input is cancelled, rejected or accepted.
                this.PopupContent = new KeyboardViewModel(string.Empty, result =>
                {
                    this.PopupContent = null;

                    if (result == null)
                    {
                        return;
                    }

                    // -1 excludes no entry, so a code matching any existing one counts as a
                    // duplicate.
                    if (!this.TryValidateCode(result, -1))
                    {
                        return;
                    }

                    this.TnVedCodes.Add(result);
                });
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during TN VED code adding.", ex);
            }
        }

        /// <summary>
        /// Opens keyboard overlay to edit an existing TN VED code.
        /// </summary>
        [RelayCommand]
        private void EditCode(string code)
        {
            int index;

            try
            {
                // IndexOf finds the first match. The index is captured now and reused when the
                // keyboard returns. A code not in the list opens nothing.
                index = this.TnVedCodes.IndexOf(code);
                if (index < 0)
                {
                    return;
                }

                this.PopupContent = new KeyboardViewModel(code, result =>
                {
                    this.PopupContent = null;

                    if (result == null)
                    {
                        return;
                    }

                    // Excluding the edited position lets a code be saved unchanged without
                    // counting as its own duplicate.
                    if (!this.TryValidateCode(result, index))
                    {
                        return;
                    }

                    this.TnVedCodes[index] = result;
                });
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during TN VED code editing.", ex);
            }
        }

        /// <summary>
        /// Removes a TN VED code; the last remaining code cannot be removed.
        /// </summary>
        [RelayCommand]
        private void RemoveCode(string code)
        {
            try
            {
                // At least one code always remains. With a single code, removal is silently
                // ignored. Removing a code not in the list changes nothing.
                if (this.TnVedCodes.Count > 1)
                {
                    this.TnVedCodes.Remove(code);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during TN VED code removing.", ex);
            }
        }

        /// <summary>
        /// Saves TN VED codes to plugin settings storage.
        /// </summary>
        [RelayCommand]
        private void Save()
        {
            try
            {
                // A snapshot list is stored. The editor closes only after the update succeeds. On
                // failure it stays open and the error is logged.
                _ = this.settingsStore.Update(s =>
                {
                    s.TnVedCodes = this.TnVedCodes.ToList();
                });

                this.CloseRequested?.Invoke();
            }
            catch (Exception ex)
            {
                this.logger.Error("Error during TN VED codes saving.", ex);
            }
        }

        /// <summary>
        /// Closes TN VED editor without saving changes.
        /// </summary>
        [RelayCommand]
        private void Close()
        {
            // In-memory edits are not written to the store.
            this.CloseRequested?.Invoke();
        }

        /// <summary>
        /// Validates TN VED code format and uniqueness; shows warning when invalid.
        /// </summary>
        /// <param name="code">Code to validate.</param>
        /// <param name="excludedIndex">Index to skip during duplicates check; -1 when adding.</param>
        private bool TryValidateCode(string code, int excludedIndex)
        {
            // Bad format and duplicates share the same warning text.
            if (!code.IsValidTnVed() || this.IsDuplicate(code, excludedIndex))
            {
                this.pluginContext.AddWarningMessage(
                    string.Format(PluginResources.TnVedCodeInvalidFormat, code),
                    PluginResources.PluginName);
                return false;
            }

            return true;
        }

        private bool IsDuplicate(string code, int excludedIndex)
        {
            for (int i = 0; i < this.TnVedCodes.Count; i++)
            {
                if (i != excludedIndex && this.TnVedCodes[i].Is(code))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
