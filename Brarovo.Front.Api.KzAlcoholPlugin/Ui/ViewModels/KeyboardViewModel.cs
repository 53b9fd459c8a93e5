/*
 * Holds the text being edited on the search keyboard and reports the outcome through the callback
 * given at construction: the current input on save, or null on close.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    internal sealed partial class KeyboardViewModel : ObservableObject
    {
        private readonly Action<string?> onResult;

        public KeyboardViewModel(string? initialText, Action<string?> onResult)
        {
            // A null starting text becomes empty, so Input does not start as null.
            input = initialText ?? string.Empty;
            this.onResult = onResult;
        }

        public string Title { get; } = PluginResources.Search;

        [ObservableProperty]
        private string input;

        [RelayCommand]
        private void SaveChanges()
        {
            onResult(Input);
        }

        [RelayCommand]
        private void Close()
        {
            onResult(null);
        }
    }
}
