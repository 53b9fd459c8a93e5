/*
 * View model for a screen where the user picks a product from the nomenclature and registers a
 * scanned marking code as an opened container. Initialize resets the screen, loads the
 * nomenclature into allProducts, filters it into Products and subscribes to scanner events.
 * Scanned data sets MarkingCode, and after a debounce the code is checked against containers
 * already registered. The open command is enabled only when a product is selected and the code has
 * passed that check; a successful registration raises NavigateBackRequested. When auto-sync
 * completes, the list is reloaded on the dispatcher thread and the selection is kept by product
 * id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.Controls;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    internal sealed partial class OpenContainerViewModel : BaseViewModel, ISubscriber, IDisposable
    {
        private readonly INomenclatureService nomenclatureService;
        private readonly IKzAlcoholService alcoholService;
        private readonly IPluginContextAdapter pluginContext;
        private readonly IDebouncer markingCodeDebouncer;
        private readonly INomenclatureAutoSyncScheduler syncScheduler;
        private readonly ILog logger;

        /// <summary>
        /// Full unfiltered list of product view models. Products holds only the items matching the
        /// search, and selection flags are set across this whole list.
        /// </summary>
        private readonly List<OpenContainerProductViewModel> allProducts = new List<OpenContainerProductViewModel>();
        /// <summary>
        /// Handles from the three scanner subscriptions. A non-empty list means the view model is
        /// already subscribed, so SubscribeToScan does nothing on a second call.
        /// </summary>
        private readonly List<IDisposable> scanSubscriptions = new List<IDisposable>();
        /// <summary>
        /// Dispatcher of the thread that constructs the view model. Sync and scan callbacks that
        /// arrive on other threads are posted to it.
        /// </summary>
        private readonly Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;

        [ObservableProperty]
        private string searchText = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOpenButtonEnabled))]
        [NotifyCanExecuteChangedFor(nameof(OpenContainerCommand))]
        private OpenContainerProductViewModel selectedProduct;

        [ObservableProperty]
        private string markingCode = string.Empty;

        [ObservableProperty]
        private string statusMessage = PluginResources.WaitingForScan;

        /// <summary>
        /// Set true only by CheckMarkingCode once the code is not already registered. It is reset
        /// to false on every edit, so the open button stays disabled until the debounced check
        /// finishes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOpenButtonEnabled))]
        [NotifyCanExecuteChangedFor(nameof(OpenContainerCommand))]
        private bool isMarkingCodeValid;

        [ObservableProperty]
        private object popupContent;

        public ObservableCollection<OpenContainerProductViewModel> Products { get; } = new ObservableCollection<OpenContainerProductViewModel>();
        public string Title { get; } = PluginResources.OpenContainerWindowTitle;
        public bool IsNotConfigured { get; private set; }
        public bool NoSearchResults { get; private set; }
        public Action NavigateBackRequested { get; set; }
        /// <summary>
        /// Also serves as the CanExecute of OpenContainerCommand, which the attributes above
        /// re-query when either input changes.
        /// </summary>
        public bool IsOpenButtonEnabled => SelectedProduct != null && IsMarkingCodeValid;

        public OpenContainerViewModel(
            INomenclatureService nomenclatureService,
            IKzAlcoholService alcoholService,
            IPluginContextAdapter pluginContext,
            IDebouncer markingCodeDebouncer,
            INomenclatureAutoSyncScheduler syncScheduler,
            ILog logger)
        {
            this.nomenclatureService = nomenclatureService;
            this.alcoholService = alcoholService;
            this.pluginContext = pluginContext;
            this.markingCodeDebouncer = markingCodeDebouncer;
            this.syncScheduler = syncScheduler;
            this.logger = logger;

            // Removed again in Dispose. Without that, the scheduler's event would keep this view
            // model alive.
            syncScheduler.Synchronized += OnAutoSyncCompleted;
        }

        void ISubscriber.Subscribe()
        {
            SubscribeToScan();
        }

        void ISubscriber.Unsubscribe()
        {
            UnsubscribeFromScan();
        }

        public void Dispose()
        {
            syncScheduler.Synchronized -= OnAutoSyncCompleted;
            markingCodeDebouncer.Dispose();

            UnsubscribeFromScan();
        }

        [RelayCommand]
        private void Initialize()
        {
            // Fresh nomenclature is loaded each time the screen is initialized. Clearing
            // SearchText also runs OnSearchTextChanged, which filters the list and deselects.
            SetSelectedProduct(null);
            MarkingCode = string.Empty;
            SearchText = string.Empty;

            var nomenclature = nomenclatureService.GetNomenclature();
            // IsNotConfigured is a plain property, so its change notification is raised by hand.
            IsNotConfigured = nomenclature.Count == 0;
            OnPropertyChanged(nameof(IsNotConfigured));

            UpdateProducts(nomenclature);
            SubscribeToScan();
        }

        [RelayCommand]
        private void Search()
        {
            // Scans are ignored while this keyboard popup is open, because OnCardScanned checks
            // PopupContent. A null result, meaning cancel, leaves the search text as it was.
            PopupContent = new KeyboardViewModel(SearchText, (result) =>
            {
                PopupContent = null;
                if (result != null)
                {
                    SearchText = result;
                }
            });
        }

        [RelayCommand]
        private void ClearSearchText()
        {
            SearchText = string.Empty;
        }

        [RelayCommand(CanExecute = nameof(IsOpenButtonEnabled))]
        private void OpenContainer()
        {
            // Guards direct execution of the command while nothing is selected.
            if (SelectedProduct == null)
            {
                return;
            }

            // On failure the screen stays open and the error is shown to the user. Only success
            // navigates back.
            var result = alcoholService.RegisterOpenedContainer(SelectedProduct.ProductId, MarkingCode.Trim());
            if (!result.IsSuccess)
            {
                logger.Warn($"Failed to register opened container. ProductId: {SelectedProduct.ProductId}.");
                pluginContext.AddErrorMessage(result.Error.ToUserMessage(), PluginResources.PluginName);
                return;
            }

            NavigateBackRequested?.Invoke();
        }

        [RelayCommand]
        private void SelectProduct(OpenContainerProductViewModel product)
        {
            SetSelectedProduct(product);
        }

        partial void OnSearchTextChanged(string value)
        {
            ApplyFilter();
            // Any change to the search clears the selection, even if the selected product still
            // matches.
            SetSelectedProduct(null);
        }

        partial void OnMarkingCodeChanged(string value)
        {
            // Whitespace-only input counts as empty. Any pending check is cancelled and the status
            // returns to waiting.
            if (string.IsNullOrEmpty(value.Trim()))
            {
                markingCodeDebouncer.Cancel();
                StatusMessage = PluginResources.WaitingForScan;
                IsMarkingCodeValid = false;
                return;
            }

            // Invalidated at once, so the previous valid result cannot be used for the new code
            // before the debounced check runs.
            IsMarkingCodeValid = false;
            markingCodeDebouncer.Debounce(CheckMarkingCode);
        }

        private void CheckMarkingCode()
        {
            // Reads MarkingCode at the moment the debounce fires, so only the latest value is
            // checked.
            var markingCode = MarkingCode.Trim();
            if (string.IsNullOrEmpty(markingCode))
            {
                return;
            }

            if (alcoholService.FindOpenedContainerByMarkingCode(markingCode) != null)
            {
                StatusMessage = PluginResources.MarkingCodeAlreadyRegistered;
                IsMarkingCodeValid = false;
                return;
            }

            StatusMessage = PluginResources.MarkingCodeValid;
            IsMarkingCodeValid = true;
        }

        private void UpdateProducts(IEnumerable<NomenclatureItemModel> nomenclature)
        {
            // Builds new item instances, so earlier selection references go stale. ReloadProducts
            // reselects by id for that reason.
            allProducts.Clear();
            foreach (var item in nomenclature)
            {
                allProducts.Add(new OpenContainerProductViewModel(item.ProductId, item.NameOnTap));
            }

            ApplyFilter();
        }

        private void SetSelectedProduct(OpenContainerProductViewModel product)
        {
            foreach (var item in allProducts)
            {
                // Flags at most one item. None is flagged when product is null or not in the list.
                item.IsSelected = item == product;
            }

            SelectedProduct = product;
        }

        private void ApplyFilter()
        {
            Products.Clear();

            // After trimming, a blank search shows all products.
            var searchText = SearchText?.Trim();
            foreach (var item in allProducts)
            {
                if (string.IsNullOrEmpty(searchText) ||
                    item.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Products.Add(item);
                }
            }

            // Separates an empty search result from an empty catalogue, which IsNotConfigured
            // covers. For example, 5 products with 0 matches gives true, while 0 products gives
            // false.
            NoSearchResults = allProducts.Count > 0 && Products.Count == 0;
            OnPropertyChanged(nameof(NoSearchResults));
        }

        private void SubscribeToScan()
        {
            if (scanSubscriptions.Count > 0)
            {
                return;
            }

            scanSubscriptions.Add(pluginContext.SubscribeToCardScanning(OnCardScanning));
            scanSubscriptions.Add(pluginContext.SubscribeToCardScanned(OnCardScanned));
            scanSubscriptions.Add(pluginContext.SubscribeToCardScanningFailed(OnCardScanningFailed));
        }

        private void OnAutoSyncCompleted(object sender, EventArgs e)
        {
            // Runs directly when already on the UI thread; otherwise the reload is posted
            // asynchronously.
            if (uiDispatcher.CheckAccess())
            {
                ReloadProducts();
                return;
            }

            uiDispatcher.BeginInvoke(new Action(ReloadProducts));
        }

        private void ReloadProducts()
        {
            // The id is remembered before the rebuild. If the sync removed that product, the
            // selection becomes null.
            var selectedProductId = SelectedProduct?.ProductId;
            var nomenclature = nomenclatureService.GetNomenclature();
            // A sync can fill a catalogue that was empty when the screen opened.
            IsNotConfigured = nomenclature.Count == 0;
            OnPropertyChanged(nameof(IsNotConfigured));
            UpdateProducts(nomenclature);
            SetSelectedProduct(selectedProductId.HasValue
                ? allProducts.FirstOrDefault(p => p.ProductId == selectedProductId.Value)
                : null);
        }

        private void UnsubscribeFromScan()
        {
            foreach (var subscription in scanSubscriptions)
            {
                subscription.Dispose();
            }

            // Clearing the list lets SubscribeToScan subscribe again later.
            scanSubscriptions.Clear();
        }

        private void OnCardScanning()
        {
            logger.Info("Card scanning started.");
        }

        private void OnCardScanningFailed()
        {
            logger.Warn("Card scanning failed.");
        }

        private bool OnCardScanned(string data)
        {
            // While a popup is open, scans are refused by returning false.
            if (PopupContent != null)
            {
                return false;
            }

            logger.Info("Card scanned: " + data);

            // Strips line breaks and surrounding whitespace, so "ABC\r\n" becomes "ABC". An empty
            // result is refused.
            var markingCode = data.Trim('\n', '\r').Trim();
            if (markingCode.Length == 0)
            {
                return false;
            }

            if (uiDispatcher.CheckAccess())
            {
                MarkingCode = markingCode;
            }
            else
            {
                // Setting MarkingCode raises change notification and starts validation, so the
                // assignment is marshaled to the UI thread. Here true is returned before the
                // posted assignment runs.
                uiDispatcher.BeginInvoke(new Func<string>(() => MarkingCode = markingCode));
            }

            return true;
        }
    }
}
