// Stand-in for the Front's API (namespace Brarovo.Front.Api): only the types and members that the
// plug-in calls, written from its callers. The plain Front behind them is StandInFront.cs.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null);
        void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null);
        void AddWarningMessage(string message, string sender, TimeSpan? timeout = null);
        void AddErrorMessage(string message, string sender, TimeSpan? timeout = null);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IRestaurant GetHostRestaurant();
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup);
        IReadOnlyList<IRestaurantSection> TryGetIncludedInMenuSectionsByProduct(IProduct product);
        IReadOnlyList<IProduct> GetActiveProducts();
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
        string GetApplicationVersion();
    }

    public interface INotificationService
    {
        IObservable<CardScannedEventArgs> CardScanned { get; }
        IObservable<EventArgs> CardScanning { get; }
        IObservable<EventArgs> CardScanningFailed { get; }
    }

    /// <summary>
    /// The Front sets these once, before it creates the plug-in.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; private set; }
        public static IOperationService Operations { get; private set; }
        public static IIntegrationService Integration { get; private set; }
        public static INotificationService Notifications { get; private set; }

        public static void Initialize(ILog log, IOperationService operations, IIntegrationService integration, INotificationService notifications)
        {
            Log = log;
            Operations = operations;
            Integration = integration;
            Notifications = notifications;
        }
    }
}

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public sealed class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message)
        {
        }
    }
}

namespace Brarovo.Front.Api.Data.Common
{
    public sealed class CardScannedEventArgs
    {
        public CardScannedEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        Device.IOuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IRestaurant
    {
        int? CrmId { get; }
        Guid DepartmentId { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
    }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        Guid Id { get; }
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
    }

    public interface IReceiptPrinter
    {
    }
}
