/*
 * Passes calls straight through to the static PluginContext entry points, giving the rest of the
 * plugin an IPluginContextAdapter instance to depend on. Menu and order-screen buttons, user
 * messages, card-scan subscriptions and cheque task processors go through PluginContext.Operations
 * or PluginContext.Notifications. Host identity comes from the host restaurant, terminal and
 * terminals group, and the plugin's own name and version are read from its assembly. The class
 * keeps no state, so every call reads the host afresh.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class PluginContextAdapter : IPluginContextAdapter
    {
        /// <summary>
        /// The handle returned by the host is passed back unchanged; the caller owns it and decides
        /// when to dispose it.
        /// </summary>
        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback)
        {
            return PluginContext.Operations.AddButtonToPluginsMenu(caption, callback);
        }

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(Api.Data.Orders.IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null)
        {
            return PluginContext.Operations.AddButtonToOrderEditScreen(caption, callback, iconGeometry);
        }

        /// <summary>
        /// A null timeout is forwarded as is, leaving the display duration to the host.
        /// </summary>
        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null)
        {
            PluginContext.Operations.AddNotificationMessage(message, sender, timeout);
        }

        public void AddWarningMessage(string message, string sender, TimeSpan? timeout = null)
        {
            PluginContext.Operations.AddWarningMessage(message, sender, timeout);
        }

        public void AddErrorMessage(string message, string sender, TimeSpan? timeout = null)
        {
            PluginContext.Operations.AddErrorMessage(message, sender, timeout);
        }

        public string GetDataStorageDirectoryPath()
        {
            return PluginContext.Integration.GetDataStorageDirectoryPath();
        }

        /// <summary>
        /// Exposes the host operation service itself, for callers that need members this adapter
        /// does not wrap.
        /// </summary>
        public IOperationService Operations => PluginContext.Operations;

        public IDisposable SubscribeToCardScanned(Func<string, bool> onScanned)
        {
            // A scan event with null Data reaches the handler as an empty string, so handlers
            // never receive null. The handler's bool result is returned from the subscription
            // callback.
            return PluginContext.Notifications.CardScanned.Subscribe(args => onScanned(args.Data ?? string.Empty));
        }

        public IDisposable SubscribeToCardScanning(Action onScanning)
        {
            // The event arguments are dropped; the handler only learns that scanning started.
            return PluginContext.Notifications.CardScanning.Subscribe(_ => onScanning());
        }

        public IDisposable SubscribeToCardScanningFailed(Action onScanningFailed)
        {
            return PluginContext.Notifications.CardScanningFailed.Subscribe(_ => onScanningFailed());
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            return PluginContext.Operations.RegisterChequeTaskProcessor(processor);
        }

        public int? GetCrmId()
        {
            // The result is nullable, so callers must handle a restaurant without a value; the
            // telemetry resource reports it as 0 in that case.
            return PluginContext.Operations.GetHostRestaurant().CrmId;
        }

        public Guid GetDepartmentId()
        {
            return PluginContext.Operations.GetHostRestaurant().DepartmentId;
        }

        public Guid GetTerminalId()
        {
            return PluginContext.Operations.GetHostTerminal().Id;
        }

        public ITerminalsGroup GetHostTerminalsGroup()
        {
            return PluginContext.Operations.GetHostTerminalsGroup();
        }

        public IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup)
        {
            return PluginContext.Operations.GetTerminalsGroupRestaurantSections(terminalsGroup);
        }

        public IReadOnlyList<IRestaurantSection> TryGetIncludedInMenuSectionsByProduct(IProduct product)
        {
            return PluginContext.Operations.TryGetIncludedInMenuSectionsByProduct(product);
        }

        public string GetApplicationVersion()
        {
            return PluginContext.Integration.GetApplicationVersion();
        }

        public string GetAssemblyName()
        {
            // Reads the assembly that defines Plugin, so the name and version belong to this
            // plugin. The host application's version comes from GetApplicationVersion instead.
            return typeof(Plugin).Assembly.GetName().Name;
        }

        public Version GetAssemblyVersion()
        {
            return typeof(Plugin).Assembly.GetName().Version;
        }
    }
}
