using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Models
{
    /// <summary>
    /// Результат загрузки номенклатуры из braratroFront.
    /// </summary>
    internal sealed class NomenclatureSourceResult
    {
        /// <summary>
        /// Создаёт экземпляр результата загрузки номенклатуры.
        /// </summary>
        /// <param name="items">Активная номенклатура.</param>
        /// <param name="hadSourceProducts">Были ли найдены исходные продукты.</param>
        /// <param name="terminalsGroupId">Идентификатор группы терминалов.</param>
        public NomenclatureSourceResult(
            IReadOnlyCollection<NomenclatureItemModel> items,
            bool hadSourceProducts,
            Guid? terminalsGroupId)
        {
            // The collection is stored as passed, without a copy or a null check. Items may be
            // empty while HadSourceProducts is true, so use the flag, not Items.Count, to tell
            // whether source products existed.
            Items = items;
            HadSourceProducts = hadSourceProducts;
            // Null is accepted here and stored unchanged.
            TerminalsGroupId = terminalsGroupId;
        }

        /// <summary>
        /// Активная номенклатура.
        /// </summary>
        public IReadOnlyCollection<NomenclatureItemModel> Items { get; }

        /// <summary>
        /// Были ли найдены исходные продукты.
        /// </summary>
        public bool HadSourceProducts { get; }

        /// <summary>
        /// Идентификатор группы терминалов.
        /// </summary>
        public Guid? TerminalsGroupId { get; }
    }
}
