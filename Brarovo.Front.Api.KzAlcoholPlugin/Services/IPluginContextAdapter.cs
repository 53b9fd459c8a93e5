/*
 * Declares the host calls the plug-in uses: buttons in the plugins menu and on the order edit
 * screen, user messages at three levels, the data folder, scanner subscriptions, cheque processor
 * registration, host identifiers and restaurant sections, and version data. Several members repeat
 * the signatures of IOperationService, and the data folder and application version repeat those of
 * IIntegrationService.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface IPluginContextAdapter
{
    IOperationService Operations { get; }

    /// <summary>
    /// Against StandInFront, the IOperationService calls with these signatures throw
    /// LicenseRestrictionException, and so does registering a cheque processor.
    /// </summary>
    IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
    IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null);
    void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null);
    void AddWarningMessage(string message, string sender, TimeSpan? timeout = null);
    void AddErrorMessage(string message, string sender, TimeSpan? timeout = null);
    string GetDataStorageDirectoryPath();
    IDisposable SubscribeToCardScanned(Func<string, bool> onScanned);
    IDisposable SubscribeToCardScanning(Action onScanning);
    IDisposable SubscribeToCardScanningFailed(Action onScanningFailed);
    IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
    int? GetCrmId();
    Guid GetDepartmentId();
    Guid GetTerminalId();
    ITerminalsGroup GetHostTerminalsGroup();
    IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup);
    IReadOnlyList<IRestaurantSection> TryGetIncludedInMenuSectionsByProduct(IProduct product);
    string GetApplicationVersion();
    string GetAssemblyName();
    Version GetAssemblyVersion();
}
