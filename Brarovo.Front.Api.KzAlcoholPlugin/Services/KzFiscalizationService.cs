/*
 * Picks marking codes for keg sales and settles them once the cheque result is known.
 * SelectMarkingCodeForSale asks storage to reserve a not-written-off container for the product and
 * hands back its code. FinalizeSale later either marks that code as fiscalized with the order and
 * receipt numbers, or releases the reservation. Both methods log errors instead of throwing, so
 * callers get null or nothing on failure.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System;
    using Brarovo.Front.Api.KzAlcoholPlugin.Data;
    using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
    using Brarovo.Front.Api.KzAlcoholPlugin.Models;

    /// <inheritdoc />
    internal sealed class KzFiscalizationService : IKzFiscalizationService
    {
        /// <summary>
        /// Адаптер хранилища плагина.
        /// </summary>
        private readonly IKzAlcoholPluginStorage storage;

        /// <summary>
        /// Логгер.
        /// </summary>
        private readonly ILog logger;

        public KzFiscalizationService(IKzAlcoholPluginStorage storage, ILog logger)
        {
            this.storage = storage;
            this.logger = logger;
        }

        /// <inheritdoc />
        public string SelectMarkingCodeForSale(Guid productId, string existingCommodityMark)
        {
            // A sale that already carries a mark is left alone, and the null tells the caller to
            // keep that mark.
            if (!string.IsNullOrEmpty(existingCommodityMark))
            {
                this.logger.Info($"CommodityMark is already set for product {productId}; skipping marking code selection.");
                return null;
            }

            try
            {
                // Storage picks and reserves the container. A null return means none is available
                // for this product.
                var container = this.storage.TryReserveEarliestNotWrittenOff(productId, DateTime.Now);
                if (container == null)
                {
                    this.logger.Info($"No opened container marking code available for product {productId}; the sale will be fiscalized without a marking code.");
                    return null;
                }

                this.logger.Info($"Reserved marking code {container.MarkingCode} for product {productId}.");
                return container.MarkingCode;
            }
            catch (Exception exception)
            {
                this.logger.Error($"Failed to reserve a marking code for product {productId}: {exception.Message}");
                // A storage error also yields null, so the sale is fiscalized without a code
                // instead of failing.
                return null;
            }
        }

        /// <inheritdoc />
        public void FinalizeSale(
            string markingCode,
            bool fiscalizationSucceeded,
            int orderNumber,
            string firstFiscalReceiptNumber)
        {
            try
            {
                if (fiscalizationSucceeded)
                {
                    // The current local time is stored along with the order and receipt numbers.
                    // The receipt number may be null, in which case it is logged as n/a.
                    this.storage.MarkFiscalized(markingCode, orderNumber, firstFiscalReceiptNumber, DateTime.Now);
                    this.logger.Info($"Marking code {markingCode} was fiscalized in order {orderNumber} (receipt: {firstFiscalReceiptNumber ?? "n/a"}).");
                }
                else
                {
                    this.storage.ReleaseReservation(markingCode);
                    this.logger.Warn($"Fiscalization failed; marking code {markingCode} reservation was released.");
                }
            }
            catch (Exception exception)
            {
                this.logger.Error($"Failed to finalize marking code {markingCode}: {exception.Message}");
            }
        }
    }
}
