/*
 * Hooks into the cash register's cheque pipeline to attach marking codes to keg sales and settle
 * them after printing. Register hands this instance to the plugin context and keeps the returned
 * handle, which Dispose releases. Before a cheque is printed, each sale whose product is in the
 * stored nomenclature and that has no mark gets a code reserved through the fiscalization service.
 * After printing, every sale carrying a mark is either recorded as fiscalized or has its
 * reservation released, depending on the print result. Virtual registers and refund or
 * cancellation cheques pass through both steps untouched, and the remaining hooks are empty or
 * return an empty result.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brarovo.Front.Api.Data.Device;
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Data.Security;
    using Brarovo.Front.Api.Devices;
    using Brarovo.Front.Api.KzAlcoholPlugin.Data;
    using Brarovo.Front.Api.KzAlcoholPlugin.Models;
    using Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;
    using Brarovo.Front.Api.UI;

    /// <summary>
    /// Обработчик задач печати чека для фискализации позиций с маркированными единицами.
    /// Выбирает маркированную единицу под позицию в <see cref="IChequeTaskProcessor.BeforeDoChequeAction"/>,
    /// финализирует статус после фискализации - в <see cref="IChequeTaskProcessor.AfterDoChequeAction"/>.
    /// </summary>
    internal sealed class KzChequeTaskProcessor : IChequeTaskProcessor, IDisposable
    {
        /// <summary>
        /// Хранилище плагина под базой станции Front.
        /// </summary>
        private readonly IKzAlcoholPluginStorage storage;

        /// <summary>
        /// Сервис фискализации маркированных единиц.
        /// </summary>
        private readonly IKzFiscalizationService fiscalizationService;

        /// <summary>
        /// Адаптер контекста плагина.
        /// </summary>
        private readonly IPluginContextAdapter pluginContext;

        /// <summary>
        /// Телеметрия.
        /// </summary>
        private readonly ITelemetryService telemetry;

        /// <summary>
        /// Логгер.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Регистрация обработчика в пуле.
        /// </summary>
        private IDisposable chequeTaskProcessorRegistration;

        public KzChequeTaskProcessor(
            IKzAlcoholPluginStorage storage,
            IKzFiscalizationService fiscalizationService,
            IPluginContextAdapter pluginContext,
            ITelemetryService telemetry,
            ILog logger)
        {
            this.storage = storage;
            this.fiscalizationService = fiscalizationService;
            this.pluginContext = pluginContext;
            this.telemetry = telemetry;
            this.logger = logger;
        }

        /// <inheritdoc />
        public bool IsPrimary => false;

        /// <inheritdoc />
        public void Dispose()
        {
            // Does nothing if Register was never called.
            this.chequeTaskProcessorRegistration?.Dispose();
        }

        /// <summary>
        /// Зарегистрировать обработчик.
        /// </summary>
        public void Register()
        {
            // The handle is kept only so that Dispose can end the registration.
            this.chequeTaskProcessorRegistration = this.pluginContext.RegisterChequeTaskProcessor(this);
        }

        /// <inheritdoc />
        public BeforeDoChequeActionResult BeforeDoChequeAction(
            ChequeTask chequeTask,
            ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions,
            IViewManager viewManager)
        {
            // A virtual register is treated as non-fiscal: sales are returned unchanged and
            // nothing is reserved.
            if (IsNonFiscalCashRegister(device))
            {
                this.logger.Info("Non-fiscal (virtual) cash register; marking code transfer is skipped.");
                return new BeforeDoChequeActionResult { Sales = chequeTask.Sales };
            }

            // Refund, product refund and cancellation cheques skip reservation, and
            // AfterDoChequeAction skips them in the same way.
            if (IsRefundCheque(chequeTask))
            {
                this.logger.Info("Refund/cancellation cheque; marking code transfer is skipped.");
                return new BeforeDoChequeActionResult { Sales = chequeTask.Sales };
            }

            // Exceptions are logged and swallowed so the cheque goes on. Sales that were given a
            // code before the failure keep it and are settled in AfterDoChequeAction.
            try
            {
                // Built once per cheque, so each sale is a set lookup against the stored
                // nomenclature.
                var kegProductIds = this.GetKegProductIds();
                // markedSales counts the keg sales seen, and markedPositions counts those that
                // received a code here.
                var markedSales = 0;
                var markedPositions = 0;

                foreach (var sale in chequeTask.Sales)
                {
                    // Sales of products outside the nomenclature pass through untouched.
                    if (!kegProductIds.Contains(sale.ProductId))
                    {
                        continue;
                    }

                    markedSales++;
                    // Returns null when the sale already has a mark, no opened container is
                    // available or the reservation fails; the sale then keeps its current
                    // CommodityMark. With three keg sales where only one gets a code, the log
                    // reads 1 of 3.
                    var selectedMark = this.fiscalizationService.SelectMarkingCodeForSale(sale.ProductId, sale.CommodityMark);
                    if (selectedMark != null)
                    {
                        // The sale is changed in place, and the same Sales collection is returned
                        // below, so the result hands the code on with the sale.
                        sale.CommodityMark = selectedMark;
                        markedPositions++;
                    }
                }

                this.logger.Info(
                    $"Prepared marking codes for cheque: {markedPositions} of {markedSales} keg positions got a marking code.");
            }
            catch (Exception exception)
            {
                this.logger.Error($"Failed to prepare marking codes for a cheque: {exception.Message}");
            }

            // Returned on success and failure alike.
            return new BeforeDoChequeActionResult { Sales = chequeTask.Sales };
        }

        /// <inheritdoc />
        public void AfterDoChequeAction(
            ChequeTask chequeTask,
            PostResult result,
            ICashRegisterInfo device,
            IOperationService operationService,
            IViewManager viewManager)
        {
            // These are the same guards as in BeforeDoChequeAction, so marks on such cheques are
            // never settled here.
            if (IsNonFiscalCashRegister(device))
            {
                this.logger.Info("Non-fiscal (virtual) cash register; marking code finalization is skipped.");
                return;
            }

            if (IsRefundCheque(chequeTask))
            {
                this.logger.Info("Refund/cancellation cheque; marking code finalization is skipped.");
                return;
            }

            try
            {
                // The print result decides for all marked sales at once. Success records them as
                // fiscalized, and failure releases their reservations.
                var succeeded = result.Success;
                var orderNumber = chequeTask.OrderNumber;
                // May be null when the result is not a CashRegisterResult or carries neither
                // number.
                var fiscalReceiptNumber = TryGetFiscalReceiptNumber(result);
                var processedPositions = 0;

                foreach (var sale in chequeTask.Sales)
                {
                    // Any non-empty mark is settled, whether it was reserved in
                    // BeforeDoChequeAction or was already present on the sale.
                    if (string.IsNullOrEmpty(sale.CommodityMark))
                    {
                        continue;
                    }

                    // FinalizeSale logs and swallows its own errors, so one bad code does not stop
                    // the rest of the loop.
                    this.fiscalizationService.FinalizeSale(sale.CommodityMark, succeeded, orderNumber, fiscalReceiptNumber);
                    processedPositions++;
                }

                // One telemetry operation per cheque, recorded only when at least one code was
                // settled.
                if (processedPositions > 0)
                {
                    using (var operation = this.telemetry.StartOperation("cheque.fiscalization"))
                    {
                        if (succeeded)
                        {
                            operation.SetSuccessStatus();
                        }
                        else
                        {
                            operation.SetFailedStatus(OperationErrorCategory.FiscalizationFailed);
                        }
                    }
                }

                // Logged even when no marked positions were processed.
                this.logger.Info(
                    $"Cheque fiscalization finished (success: {succeeded}), order {orderNumber}; processed {processedPositions} marking codes.");
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, and nothing is rethrown to the caller.
                this.logger.Error($"Failed to finalize marking codes for a cheque: {exception.Message}");
            }
        }

        /// <inheritdoc />
        public void BeforePayIn(
            ICashRegisterInfo device,
            decimal sumToPayIn,
            bool isCloseSession,
            IUser cashier,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforePayOut(
            ICashRegisterInfo device,
            decimal availableSum,
            ref decimal sumToPayOut,
            bool isCloseSession,
            IUser cashier,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforeZReport(
            ICashRegisterInfo device,
            decimal cashRest,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(
            Ffd11CorrectionTask correctionTask,
            ICashRegisterInfo device,
            IViewManager viewManager)
        {
            // Correction cheques are not handled, and a fresh result is returned without setting
            // Sales.
            return new BeforeDoChequeActionResult();
        }

        /// <inheritdoc />
        public void AfterZReport(
            ICashRegisterInfo device,
            PostResult result,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterPayIn(
            ICashRegisterInfo device,
            decimal sum,
            PostResult result,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterPayOut(
            ICashRegisterInfo device,
            decimal sum,
            PostResult result,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(
            Ffd11CorrectionTask correctionTask,
            PostResult result,
            ICashRegisterInfo device,
            IOperationService operationService,
            IViewManager viewManager)
        {
        }

        /// <summary>
        /// Id позиций из Номенклатуры РКМ.
        /// </summary>
        private HashSet<Guid> GetKegProductIds()
        {
            // A product listed more than once in the nomenclature collapses into one entry.
            return new HashSet<Guid>(this.storage.GetNomenclature().Select(item => item.ProductId));
        }

        /// <summary>
        /// Возвратен ли чек.
        /// </summary>
        private static bool IsRefundCheque(ChequeTask chequeTask) =>
            chequeTask.IsRefund || chequeTask.IsProductRefund || chequeTask.IsCancellation;

        /// <summary>
        /// The virtual flag alone decides whether a register counts as non-fiscal.
        /// </summary>
        private static bool IsNonFiscalCashRegister(ICashRegisterInfo device) => device.IsVirtual;

        /// <summary>
        /// Номер чека из результата операции на кассе.
        /// </summary>
        private static string TryGetFiscalReceiptNumber(PostResult result) =>
            (result as CashRegisterResult)?.DocumentNumber ?? (result as CashRegisterResult)?.SaleNumber?.ToString();
    }
}
