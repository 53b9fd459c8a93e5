using System;
using System.Collections.Generic;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data;

internal interface IKzAlcoholPluginStorage
{
    bool IsStorageAvailable { get; }

    int GetCurrentDbVersion();
    IReadOnlyCollection<MenuItemProductInfoEntityItem> GetNomenclature();
    void Initialize();
    void UpdateMenuItemProductInfos(IReadOnlyCollection<MenuItemProductInfoEntityItem> newProducts);

    /// <summary>
    /// идентификатор последней использованной в выгрузке номенклатуры папки ресторана
    /// </summary>
    /// <returns>сохранённый ранее идентификатор либо null (синхронизация с глобальным справочником)</returns>
    Guid? GetLastSyncedTerminalsGroupId();
    /// <summary>
    /// Passing null stores the global-directory state described for the getter.
    /// </summary>
    void SetLastSyncedTerminalsGroupId(Guid? terminalsGroupId);

    /// <summary>
    /// The unique MarkingCode index means a code that is already stored cannot be added a second
    /// time.
    /// </summary>
    bool TryAddOpenedContainer(OpenedContainerEntityItem openedContainer);
    IReadOnlyCollection<OpenedContainerEntityItem> GetOpenedContainers();

    /// <summary>
    /// Codes are unique in the table, so at most one row can match.
    /// </summary>
    OpenedContainerEntityItem? FindOpenedContainerByMarkingCode(string markingCode);

    /// <summary>Резервирует старейшую не списанную марку товара под чек. <c>null</c> — нет подходящей марки.</summary>
    OpenedContainerEntityItem? TryReserveEarliestNotWrittenOff(Guid productId, DateTime reservedAt);

    /// <summary>Отмечает марку зафискализированной и снимает резерв.</summary>
    void MarkFiscalized(string markingCode, int orderNumber, string? firstFiscalReceiptNumber, DateTime fiscalizedAt);

    /// <summary>Снимает резерв марки (отмена чека).</summary>
    void ReleaseReservation(string markingCode);

    /// <summary>Снимает резерв марок старше <paramref name="olderThan"/>; возвращает число освобождённых.</summary>
    int ReleaseStaleReservations(DateTime olderThan);
}
