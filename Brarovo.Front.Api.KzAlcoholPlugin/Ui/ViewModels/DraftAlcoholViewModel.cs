/*
 * Backs the draft alcohol list. Initialize loads the opened containers, pairs each with a product
 * name from the nomenclature and stores them in a master list. ApplyFilter rebuilds the bound
 * Containers collection from that list using the status filter and the trimmed search text. It
 * reruns whenever SearchText or SelectedFilter changes through their generated setters. Search
 * text comes from an external keyboard reached through ShowKeyboardRequested.
 */
using System;
using System.Collections.Generic;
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
    internal sealed partial class DraftAlcoholViewModel : BaseViewModel
    {
        private readonly IKzAlcoholService alcoholService;
        private readonly INomenclatureService nomenclatureService;
        private readonly IPluginContextAdapter pluginContext;
        private readonly ILog logger;

        private readonly List<DraftAlcoholItemViewModel> allContainers;

        public DraftAlcoholViewModel(
            IKzAlcoholService alcoholService,
            INomenclatureService nomenclatureService,
            IPluginContextAdapter pluginContext,
            ILog logger)
        {
            this.alcoholService = alcoholService;
            this.nomenclatureService = nomenclatureService;
            this.pluginContext = pluginContext;
            this.logger = logger;

            allContainers = new List<DraftAlcoholItemViewModel>();
            // This assigns the backing field, so no change notification or filter pass runs until
            // Initialize.
            searchText = string.Empty;

            Containers = new ObservableCollection<DraftAlcoholItemViewModel>();
        }

        public ObservableCollection<DraftAlcoholItemViewModel> Containers { get; }

        /// <summary>
        /// These are plain properties, so ApplyFilter raises their change notifications by hand.
        /// </summary>
        public bool NoActiveContainers { get; private set; }

        public bool NothingFound { get; private set; }

        /// <summary>
        /// Receives the current text and a callback for the edited result; if it is unset, Search
        /// does nothing.
        /// </summary>
        public Action<string, Action<string>>? ShowKeyboardRequested { get; set; }

        [ObservableProperty]
        private string searchText;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFilterAll), nameof(IsFilterNotWrittenOff), nameof(IsFilterFiscalized))]
        private MarkingCodeFilter selectedFilter;

        public bool IsFilterAll => SelectedFilter == MarkingCodeFilter.All;

        public bool IsFilterNotWrittenOff => SelectedFilter == MarkingCodeFilter.NotWrittenOff;

        public bool IsFilterFiscalized => SelectedFilter == MarkingCodeFilter.Fiscalized;

        [RelayCommand]
        private void Initialize()
        {
            try
            {
                logger.Info("Draft alcohol list initialization started.");

                // Cleared first, so a repeated Initialize rebuilds the list instead of appending
                // duplicates.
                allContainers.Clear();

                // Maps product id to tap name. Duplicate ids make ToDictionary throw, which lands
                // in the catch block and leaves Containers unrefreshed.
                var productNames = nomenclatureService.GetNomenclature().ToDictionary(p => p.ProductId, p => p.NameOnTap);

                foreach (var container in alcoholService.GetOpenedContainers())
                {
                    // A container whose product is missing from the nomenclature keeps its row
                    // under the removed-product label.
                    var productName = productNames.TryGetValue(container.ProductId, out var name)
                        ? name
                        : PluginResources.ProductRemoved;

                    allContainers.Add(new DraftAlcoholItemViewModel(container, productName));
                }

                ApplyFilter();
            }
            catch (Exception ex)
            {
                logger.Error("Error during draft alcohol list initialization.", ex);

                // Failures are logged and shown as a plugin error message instead of being
                // rethrown.
                pluginContext.AddErrorMessage(
                    PluginResources.DraftAlcoholListLoadError,
                    PluginResources.PluginName);
            }
        }

        [RelayCommand]
        private void Search()
        {
            try
            {
                ShowKeyboardRequested?.Invoke(
                    SearchText,
                    result =>
                    {
                        // A null result, which KeyboardViewModel's Close passes, leaves the text
                        // as it is. A changed value reruns ApplyFilter through
                        // OnSearchTextChanged.
                        if (result is not null)
                        {
                            SearchText = result;
                        }
                    });
            }
            catch (Exception ex)
            {
                logger.Error("Error during search.", ex);
            }
        }

        [RelayCommand]
        private void ClearSearchText()
        {
            SearchText = string.Empty;
        }

        [RelayCommand]
        private void SetFilterAll()
        {
            SelectedFilter = MarkingCodeFilter.All;
        }

        [RelayCommand]
        private void SetFilterNotWrittenOff()
        {
            SelectedFilter = MarkingCodeFilter.NotWrittenOff;
        }

        [RelayCommand]
        private void SetFilterFiscalized()
        {
            SelectedFilter = MarkingCodeFilter.Fiscalized;
        }

        private void ApplyFilter()
        {
            Containers.Clear();

            // For example, "  abc " is searched as "abc". Text made only of spaces is treated as
            // no search.
            var search = SearchText.Trim();

            foreach (var item in allContainers)
            {
                if (!MatchesFilter(item)) continue;
                if (!string.IsNullOrEmpty(search) && !MatchesSearch(item, search)) continue;

                Containers.Add(item);
            }

            // An empty master list means nothing was loaded; a non-empty list with no matches
            // means the filters excluded everything. At most one of the two flags is true.
            NoActiveContainers = allContainers.Count == 0;
            NothingFound = allContainers.Count > 0 && Containers.Count == 0;
            OnPropertyChanged(nameof(NoActiveContainers));
            OnPropertyChanged(nameof(NothingFound));
        }

        private bool MatchesFilter(DraftAlcoholItemViewModel item)
        {
            // NotWrittenOff keeps every status except Fiscalized; All and any other value keep
            // everything.
            return SelectedFilter switch
            {
                MarkingCodeFilter.NotWrittenOff => item.Container.MarkingCodeStatus != MarkingCodeStatus.Fiscalized,
                MarkingCodeFilter.Fiscalized => item.Container.MarkingCodeStatus == MarkingCodeStatus.Fiscalized,
                _ => true
            };
        }

        private static bool MatchesSearch(DraftAlcoholItemViewModel item, string search)
        {
            // Case-insensitive substring match on product name, marking code or first receipt
            // number, so "vod" matches "Vodka". A null receipt number maps to -1 and fails its
            // check.
            return item.ProductName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                || item.Container.MarkingCode.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.Container.FirstFiscalReceiptNumber?.IndexOf(search, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0;
        }

        /// <summary>
        /// The toolkit calls these hooks only when the value actually changes, so selecting the
        /// current filter again skips the rebuild.
        /// </summary>
        partial void OnSearchTextChanged(string value) => ApplyFilter();

        partial void OnSelectedFilterChanged(MarkingCodeFilter value) => ApplyFilter();
    }
}
