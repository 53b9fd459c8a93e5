using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Models
{
    /// <summary>
    /// Представляет проливную емкость в одной из вкладок окна "Порционный алкоголь" и все связанные данные.
    /// </summary>
    internal sealed class OpenedContainerModel
    {
        /// <summary>
        /// Уникальный идентификатор записи.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Идентификатор продукта.
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Код маркировки.
        /// </summary>
        public string MarkingCode { get; set; }

        /// <summary>
        /// Дата и время открытия.
        /// </summary>
        public DateTime OpenedAt { get; set; }

        /// <summary>
        /// Статус кода маркировки при открытии.
        /// </summary>
        public MarkingCodeStatus MarkingCodeStatus { get; set; }

        /// <summary>
        /// Номер заказа braratroFront.
        /// </summary>
        public int? OrderNumber { get; set; }

        /// <summary>
        /// Номер первого чека фиксации продажи.
        /// </summary>
        public string? FirstFiscalReceiptNumber { get; set; }

        /// <summary>
        /// Дата и время первого чека фиксации продажи.
        /// </summary>
        public DateTime? FirstFiscalizedAt { get; set; }

        /// <summary>
        /// Дата и время резервирования.
        /// </summary>
        public DateTime? ReservedAt { get; set; }

        /// <summary>
        /// Конвертирует запись открытой емкости в форме, как она лежит в БД плагина, в формат <see cref="OpenedContainerModel"/>.
        /// </summary>
        /// <param name="item">Запись открытой емкости в формате из-БД</param>
        /// <returns>Модель запись открытой емкости.</returns>
        public static OpenedContainerModel CreateFrom(OpenedContainerEntityItem item)
        {
            // Every field is copied one-to-one from the entity. OrderNumber,
            // FirstFiscalReceiptNumber, FirstFiscalizedAt and ReservedAt stay null when they are
            // null in the entity. A field added to the entity must also be added here, or it will
            // keep its default value in the model.
            return new OpenedContainerModel
            {
                Id = item.Id,
                ProductId = item.ProductId,
                MarkingCode = item.MarkingCode,
                OpenedAt = item.OpenedAt,
                MarkingCodeStatus = item.MarkingCodeStatus,
                OrderNumber = item.OrderNumber,
                FirstFiscalReceiptNumber = item.FirstFiscalReceiptNumber,
                FirstFiscalizedAt = item.FirstFiscalizedAt,
                ReservedAt = item.ReservedAt
            };
        }
    }
}
