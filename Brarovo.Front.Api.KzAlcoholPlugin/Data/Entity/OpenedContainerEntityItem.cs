using System;
using LinqToDB.Mapping;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

/// <summary>
/// Отсканированная марка открытой стеклянной тары, которая (на данный момент)
/// была или уже зафискализирована, или находится в процессе фискализации.
/// </summary>
[Table("OpenedContainers"), Serializable]
internal sealed class OpenedContainerEntityItem
{
    /// <summary>
    /// Objects built this way keep Id as Guid.Empty until the mapper or caller assigns one.
    /// </summary>
    public OpenedContainerEntityItem()
    {
    }

    /// <param name="productId">Идентификатор номенклатурной позиции, для которой пробит код маркировки. Используется фискализатором KZ.</param>
    /// <param name="markingCode">Полный код маркировки. Отправляется в фискализатор KZ.</param>
    /// <param name="openedAt">Дата и время первичного сканирования текущей открытой стеклянной тары.</param>
    /// <param name="markingCodeStatus">Статус марки маркировки.</param>
    public OpenedContainerEntityItem(Guid productId, string markingCode, DateTime openedAt,
        MarkingCodeStatus markingCodeStatus)
    {
        // A new id is generated for each scan. Uniqueness of the code itself comes from the
        // MarkingCode index, not from this key.
        Id = Guid.NewGuid();
        ProductId = productId;
        MarkingCode = markingCode;
        OpenedAt = openedAt;
        MarkingCodeStatus = markingCodeStatus;
    }

    [PrimaryKey, NotNull, Column] public Guid Id { get; set; }
    [NotNull, Column] public Guid ProductId { get; set; }
    /// <summary>
    /// Must be unique across the table because of UX_OpenedContainers_MarkingCode.
    /// </summary>
    [NotNull, Column] public string MarkingCode { get; set; } = string.Empty;
    [NotNull, Column] public DateTime OpenedAt { get; set; }
    [NotNull, Column] public MarkingCodeStatus MarkingCodeStatus { get; set; }

    // Атрибуты фискализации (null = фискализации не было).
    [Nullable, Column] public int? OrderNumber { get; set; }
    /// <summary>
    /// Nullable in the file's own sense: null until the first receipt carrying this code is
    /// fiscalized.
    /// </summary>
    [Nullable, Column] public string? FirstFiscalReceiptNumber { get; set; }
    [Nullable, Column] public DateTime? FirstFiscalizedAt { get; set; }

    // Резервирование марки под чек, ещё не дошедший до фискализации.
    [Nullable, Column] public DateTime? ReservedAt { get; set; }
}
