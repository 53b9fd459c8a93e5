// Stand-in for the Front's cash register API: only the types and members that the plug-in calls,
// written from its callers (KzChequeTaskProcessor).
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Data.Device
{
    public interface IOuterEconomicActivityNomenclatureCode
    {
        string OuterEanCode { get; }
    }

    public interface ICashRegisterInfo
    {
        bool IsVirtual { get; }
    }

    public sealed class CashRegisterChequeExtensions
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class PostResult
    {
        public bool Success { get; set; }
    }

    public class CashRegisterResult : PostResult
    {
        public string DocumentNumber { get; set; }
        public int? SaleNumber { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public sealed class ChequeSale
    {
        public System.Guid ProductId { get; set; }
        public string CommodityMark { get; set; }
    }

    public sealed class ChequeTask
    {
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public bool IsRefund { get; set; }
        public bool IsProductRefund { get; set; }
        public bool IsCancellation { get; set; }
        public int OrderNumber { get; set; }
    }

    public sealed class Ffd11CorrectionTask
    {
    }
}

namespace Brarovo.Front.Api.Devices
{
    public sealed class BeforeDoChequeActionResult
    {
        public List<ChequeSale> Sales { get; set; }
    }

    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
    }
}
