using System;
using LinqToDB.Mapping;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

/// <summary>
/// Информация о номенклатурной позиции из справочника продуктов,
/// необходимая для него KZ-плагину.
/// </summary>
[Table("MenuItemProductInfo"), Serializable]
internal sealed class MenuItemProductInfoEntityItem
{
    public MenuItemProductInfoEntityItem()
    {
    }

    public MenuItemProductInfoEntityItem(Guid productId, string productName)
    {
        ProductId = productId;
        ProductName = productName;
    }

    /// <summary>
    /// The primary key allows one row per product. The name defaults to empty so the NotNull column
    /// never receives null.
    /// </summary>
    [Column, PrimaryKey, NotNull] public Guid ProductId { get; set; }
    [Column, NotNull] public string ProductName { get; set; } = string.Empty;
}
