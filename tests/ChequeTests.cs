/*
 * Tests how KzChequeTaskProcessor puts opened-container marking codes on cheque sales and settles
 * them after printing, using a Front fixture that resolves the plug-in's services. Each test
 * starts with two products and two porter containers, then calls BeforeDoChequeAction and
 * AfterDoChequeAction in that order and reads the container state back from storage.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class ChequeTests : IDisposable
{
    private sealed class CashRegister : ICashRegisterInfo
    {
        public bool IsVirtual { get; set; }
    }

    private readonly Front front = new Front();
    private readonly Product porter;
    private readonly Product lemonade;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from this state and Dispose
    /// tears the fixture down afterwards.
    /// </summary>
    public ChequeTests()
    {
        porter = front.AddProduct("Porter");
        lemonade = front.AddProduct("Lemonade", "2202 10 000 0");
        front.Get<INomenclatureSyncCoordinator>().TrySynchronize();
        // NEWER was opened 1 minute ago and OLDER 10 minutes ago, so OLDER is the earliest code
        // for porter.
        AddContainer(porter.Id, "NEWER", -1);
        AddContainer(porter.Id, "OLDER", -10);
    }

    public void Dispose() => front.Dispose();

    private IKzAlcoholPluginStorage Storage => front.Get<IKzAlcoholPluginStorage>();

    private void AddContainer(Guid productId, string code, int openedMinutesAgo) =>
        Storage.TryAddOpenedContainer(new OpenedContainerEntityItem(productId, code, DateTime.Now.AddMinutes(openedMinutesAgo), MarkingCodeStatus.NotWrittenOff));

    private OpenedContainerEntityItem Container(string code) => Storage.FindOpenedContainerByMarkingCode(code);

    private ChequeTask Cheque(int orderNumber, params ChequeSale[] sales)
    {
        var cheque = new ChequeTask { OrderNumber = orderNumber };
        cheque.Sales.AddRange(sales);
        return cheque;
    }

    /// <summary>
    /// Runs both hooks on one register and returns the sales from the first hook; these tests
    /// expect the processor to work with a null view manager and a null operation service.
    /// </summary>
    private List<ChequeSale> Print(ChequeTask cheque, PostResult result, bool isVirtual = false)
    {
        var processor = front.Get<KzChequeTaskProcessor>();
        var register = new CashRegister { IsVirtual = isVirtual };
        var sales = processor.BeforeDoChequeAction(cheque, register, new CashRegisterChequeExtensions(), null).Sales;
        processor.AfterDoChequeAction(cheque, result, register, null, null);
        return sales;
    }

    [Fact]
    public void KegSaleTakesTheOldestCodeWhichIsFiscalizedWithTheReceipt()
    {
        var cheque = Cheque(42, new ChequeSale { ProductId = porter.Id }, new ChequeSale { ProductId = lemonade.Id }, new ChequeSale { ProductId = porter.Id, CommodityMark = "PRINTED" });
        var processor = front.Get<KzChequeTaskProcessor>();

        var sales = processor.BeforeDoChequeAction(cheque, new CashRegister(), new CashRegisterChequeExtensions(), null).Sales;
        // The first porter sale gets OLDER, lemonade gets nothing because it has no container, and
        // the sale that already has PRINTED keeps it without taking NEWER.
        Assert.Equal(new[] { "OLDER", null, "PRINTED" }, sales.Select(sale => sale.CommodityMark));
        Assert.Equal(MarkingCodeStatus.ReservedForFirstReceipt, Container("OLDER").MarkingCodeStatus);

        // SaleNumber 7 with no DocumentNumber becomes the receipt number "7", and the order number
        // 42 comes from the cheque.
        processor.AfterDoChequeAction(cheque, new CashRegisterResult { Success = true, SaleNumber = 7 }, new CashRegister(), null, null);
        var older = Container("OLDER");
        Assert.Equal(MarkingCodeStatus.Fiscalized, older.MarkingCodeStatus);
        Assert.Equal(42, older.OrderNumber);
        Assert.Equal("7", older.FirstFiscalReceiptNumber);
        Assert.Null(older.ReservedAt);

        // With both DocumentNumber "D-9" and SaleNumber 8 set, the receipt number is "D-9"; this
        // sale gets NEWER because OLDER is already fiscalized.
        Print(Cheque(43, new ChequeSale { ProductId = porter.Id }), new CashRegisterResult { Success = true, DocumentNumber = "D-9", SaleNumber = 8 });
        Assert.Equal("D-9", Container("NEWER").FirstFiscalReceiptNumber);
    }

    [Fact]
    public void FailedPrintReleasesTheCode()
    {
        // The failed print is a plain PostResult. The sale still carried OLDER, but the container
        // goes back to NotWrittenOff and its reservation time is cleared.
        var sales = Print(Cheque(42, new ChequeSale { ProductId = porter.Id }), new PostResult { Success = false });

        Assert.Equal("OLDER", sales[0].CommodityMark);
        var older = Container("OLDER");
        Assert.Equal(MarkingCodeStatus.NotWrittenOff, older.MarkingCodeStatus);
        Assert.Null(older.ReservedAt);
    }

    [Fact]
    public void RefundsAndVirtualRegistersAreSkipped()
    {
        // A refund cheque gets no marking code, and neither does a sale on a virtual register; no
        // container leaves NotWrittenOff.
        var refund = Cheque(42, new ChequeSale { ProductId = porter.Id });
        refund.IsRefund = true;
        Assert.Null(Print(refund, new PostResult { Success = true })[0].CommodityMark);

        Assert.Null(Print(Cheque(43, new ChequeSale { ProductId = porter.Id }), new PostResult { Success = true }, isVirtual: true)[0].CommodityMark);
        Assert.All(Storage.GetOpenedContainers(), container => Assert.Equal(MarkingCodeStatus.NotWrittenOff, container.MarkingCodeStatus));
    }

    [Fact]
    public void StaleReservationIsReleasedAndAFreshOneKept()
    {
        // OLDER is reserved at a time one minute past
        // FiscalizationConfiguration.ReservationTimeout ago, while LEMON is reserved now, so the
        // cleaner should release only OLDER.
        AddContainer(lemonade.Id, "LEMON", -1);
        Storage.TryReserveEarliestNotWrittenOff(porter.Id, DateTime.Now - FiscalizationConfiguration.ReservationTimeout - TimeSpan.FromMinutes(1));
        Storage.TryReserveEarliestNotWrittenOff(lemonade.Id, DateTime.Now);

        front.Get<StaleReservationCleaner>().CleanupStaleReservations();

        Assert.Equal(MarkingCodeStatus.NotWrittenOff, Container("OLDER").MarkingCodeStatus);
        Assert.Equal(MarkingCodeStatus.ReservedForFirstReceipt, Container("LEMON").MarkingCodeStatus);
    }
}
