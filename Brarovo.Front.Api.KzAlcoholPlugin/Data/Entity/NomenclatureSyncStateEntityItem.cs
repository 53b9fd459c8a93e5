/*
 * Entity for one row of the NomenclatureSyncState key-value table: a string primary key mapped to
 * a nullable Guid. LastSyncedTerminalsGroupIdKey names the row holding the last synced terminals
 * group.
 */
using System;
using LinqToDB.Mapping;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

/// <summary>
/// Состояние синхронизации справочника продуктов (ключ-значение в БД плагина).
/// </summary>
[Table("NomenclatureSyncState")]
internal sealed class NomenclatureSyncStateEntityItem
{
    public const string LastSyncedTerminalsGroupIdKey = "LastSyncedTerminalsGroupId";

    public NomenclatureSyncStateEntityItem()
    {
    }

    public NomenclatureSyncStateEntityItem(string key, Guid? value)
    {
        Key = key;
        Value = value;
    }

    [Column, PrimaryKey, NotNull] public string Key { get; set; }
    [Column, Nullable] public Guid? Value { get; set; }
}
