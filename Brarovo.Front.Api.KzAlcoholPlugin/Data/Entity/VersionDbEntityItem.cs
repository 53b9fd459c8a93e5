using System;
using LinqToDB.Mapping;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

/// <summary>
/// Информация о версии БД плагина.
/// </summary>
[Table("VersionDb")]
internal sealed class VersionDbEntityItem
{
    /// <summary>
    /// ключ записи о версии БД.
    /// </summary>
    public const string VersionDbRowId = "LastRunnedDbMigration";

    public VersionDbEntityItem()
    {
    }

    /// <summary>
    /// Always uses the single fixed key, so storing a new version overwrites the one row instead of
    /// adding history.
    /// </summary>
    public VersionDbEntityItem(int number)
    {
        Key = VersionDbRowId;
        Number = number;
        // DateTime.Now gives local terminal time, not UTC.
        DateTime = DateTime.Now;
    }

    [PrimaryKey, NotNull, Column] public string Key { get; set; }
    [NotNull, Column] public int Number { get; set; }
    [NotNull, Column] public DateTime DateTime { get; set; }
}
