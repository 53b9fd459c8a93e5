using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Models
{
    /// <summary>
    /// Модель номенклатуры.
    /// </summary>
    internal sealed class NomenclatureItemModel
    {
        /// <summary>
        /// Идентификатор продукта.
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Наименование в заказах.
        /// </summary>
        public string NameOnTap { get; set; }

        /// <summary>
        /// Создаёт экземпляр модели <see cref="NomenclatureItemModel"/> на основе записи репозитория номенклатуры в БД плагина.
        /// </summary>
        /// <param name="p">Запись об активной номенклатуре товара формата из-БД.</param>
        /// <returns>Модель номенклатуры.</returns>
        public static NomenclatureItemModel CreateFrom(MenuItemProductInfoEntityItem p)
        {
            // The entity's ProductName feeds NameOnTap. The names differ, so keep this mapping in
            // line with AsMenuItem when renaming either side.
            return new NomenclatureItemModel
            {
                ProductId = p.ProductId,
                NameOnTap = p.ProductName
            };
        }

        /// <summary>
        /// Создаёт экземпляр типа <see cref="MenuItemProductInfoEntityItem">запись номенклатуры</see> на основе данных из текущего экземпляра <see cref="NomenclatureItemModel"/>.
        /// </summary>
        /// <returns><see cref="MenuItemProductInfoEntityItem">Запись об активной номенклатуре товара формата из-БД</see></returns>
        public MenuItemProductInfoEntityItem AsMenuItem()
        {
            // This passes back the same two fields that CreateFrom reads, in the order ProductId,
            // then name.
            return new MenuItemProductInfoEntityItem(this.ProductId, this.NameOnTap);
        }
    }
}
