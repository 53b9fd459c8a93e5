// Stand-in for the Front point-of-sale program that loads the plug-in: a plain Front behind the
// stand-in API. It logs to the console, keeps its data in a folder the host names, holds an
// in-memory product catalogue that the host fills, raises the scanner notifications the host asks
// for, and prints and keeps user messages. It holds no licence for any plug-in module: hooking a
// plug-in into the Front always throws LicenseRestrictionException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        private static void Write(string level, string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
    }

    public sealed class TnVedCode : IOuterEconomicActivityNomenclatureCode
    {
        public TnVedCode(string outerEanCode) => OuterEanCode = outerEanCode;
        public string OuterEanCode { get; }
    }

    public sealed class Product : IProduct
    {
        public Product(string name, string tnVedCode, params RestaurantSection[] menuSections)
        {
            Name = name;
            OuterEconomicActivityNomenclatureCode = tnVedCode == null ? null : new TnVedCode(tnVedCode);
            MenuSections = menuSections;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public IOuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; }
        public bool IsActive { get; set; } = true;
        /// <summary>The restaurant sections whose menus include this product.</summary>
        public IReadOnlyList<IRestaurantSection> MenuSections { get; }
    }

    public sealed class RestaurantSection : IRestaurantSection
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; } = Guid.NewGuid();
        public List<IRestaurantSection> Sections { get; } = new List<IRestaurantSection>();
    }

    public sealed class Terminal : ITerminal
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class Restaurant : IRestaurant
    {
        public int? CrmId { get; set; } = 1;
        public Guid DepartmentId { get; } = Guid.NewGuid();
    }

    public sealed class StandInFront : IOperationService, IIntegrationService, INotificationService
    {
        private readonly Subject<CardScannedEventArgs> cardScanned = new Subject<CardScannedEventArgs>();
        private readonly Subject<EventArgs> cardScanning = new Subject<EventArgs>();
        private readonly string dataDirectory;

        public StandInFront(string dataDirectory)
        {
            this.dataDirectory = dataDirectory;
        }

        public ILog Log { get; } = new ConsoleLog();
        public Restaurant Restaurant { get; } = new Restaurant();
        public Terminal Terminal { get; } = new Terminal();
        /// <summary>The host terminal's group; the host may move the terminal to another one.</summary>
        public TerminalsGroup TerminalsGroup { get; set; } = new TerminalsGroup();
        public List<Product> Products { get; } = new List<Product>();
        /// <summary>Every user message, as "Kind: message".</summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>Sets PluginContext, as the Front does before it creates a plug-in.</summary>
        public StandInFront Install()
        {
            PluginContext.Initialize(Log, this, this, this);
            return this;
        }

        /// <summary>A scanner read: CardScanning, then CardScanned with the data.</summary>
        public void Scan(string data)
        {
            cardScanning.OnNext(EventArgs.Empty);
            cardScanned.OnNext(new CardScannedEventArgs(data));
        }

        public IObservable<CardScannedEventArgs> CardScanned => cardScanned;
        public IObservable<EventArgs> CardScanning => cardScanning;
        /// <summary>The stand-in's scanner never fails a read.</summary>
        public IObservable<EventArgs> CardScanningFailed { get; } = Observable.Never<EventArgs>();

        public string GetDataStorageDirectoryPath() => dataDirectory;
        public string GetApplicationVersion() => "stand-in";

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback) => throw NotLicensed();
        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null) => throw NotLicensed();
        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor) => throw NotLicensed();

        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null) => AddMessage("Notification", message, sender);
        public void AddWarningMessage(string message, string sender, TimeSpan? timeout = null) => AddMessage("Warning", message, sender);
        public void AddErrorMessage(string message, string sender, TimeSpan? timeout = null) => AddMessage("Error", message, sender);

        public IRestaurant GetHostRestaurant() => Restaurant;
        public ITerminal GetHostTerminal() => Terminal;
        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup) =>
            (terminalsGroup as TerminalsGroup)?.Sections ?? new List<IRestaurantSection>();

        public IReadOnlyList<IRestaurantSection> TryGetIncludedInMenuSectionsByProduct(IProduct product) => (product as Product)?.MenuSections;

        public IReadOnlyList<IProduct> GetActiveProducts() => Products.Where(p => p.IsActive).ToList();

        private void AddMessage(string kind, string message, string sender)
        {
            Messages.Add(kind + ": " + message);
            Console.WriteLine($"[{kind} from {sender}] {message}");
        }

        private static LicenseRestrictionException NotLicensed() =>
            new LicenseRestrictionException("The Front holds no licence for this plug-in module.");
    }
}
