/*
 * Builds the alcohol nomenclature for the current station from the active assortment. Active
 * products are first narrowed to those whose OuterEconomicActivityNomenclatureCode matches any of
 * the TnVedCodes in the plugin settings. They are then narrowed to those included in a menu
 * section of the host terminals group. Each remaining product becomes an item with its id and
 * name. The result also records whether any alcohol product existed before the section filter, and
 * the host group id if there is one.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
    using Brarovo.Front.Api.KzAlcoholPlugin.Models;

    /// <summary>
    /// Предоставляет номенклатуру из ассортимента текущей станции Front-а.
    /// </summary>
    internal sealed class AssortmentNomenclatureProvider : IAlcoholMarkingPluginNomenclatureProvider
    {
        private readonly IPluginContextAdapter pluginContext;
        private readonly IPluginSettingsStore settingsStore;
        private readonly ILog logger;

        public AssortmentNomenclatureProvider(
            IPluginContextAdapter pluginContext,
            IPluginSettingsStore settingsStore,
            ILog logger)
        {
            this.pluginContext = pluginContext;
            this.settingsStore = settingsStore;
            this.logger = logger;
        }

        public NomenclatureSourceResult GetNomenclatureItems()
        {
            this.logger.Info("Nomenclature sync: getting active assortment products...");

            // Settings are loaded anew on each call, so edits to TnVedCodes apply from the next
            // sync.
            var excisableKinds = this.settingsStore.Load().TnVedCodes;
            var alcoholProducts = this.pluginContext.Operations.GetActiveProducts()
                .Where(p => p.OuterEconomicActivityNomenclatureCode.IsAnyOf(excisableKinds))
                .ToList();
            // Taken before the section filter, so the result can report alcohol products even when
            // items ends up empty because none of them is on this group's menu.
            var hasAlcoholProducts = alcoholProducts.Count > 0;

            var hostGroup = this.pluginContext.GetHostTerminalsGroup();
            var groupSectionIds = new HashSet<System.Guid>(
                this.pluginContext.GetTerminalsGroupRestaurantSections(hostGroup).Select(s => s.Id));

            var items = alcoholProducts
                .Where(product => this.IsSoldInGroup(product, groupSectionIds))
                .Select(product => new NomenclatureItemModel
                {
                    ProductId = product.Id,
                    NameOnTap = product.Name,
                })
                .ToList();

            this.logger.Info($"Nomenclature sync: {items.Count} alcohol products selected.");
            return new NomenclatureSourceResult(items, hasAlcoholProducts, hostGroup?.Id);
        }

        private bool IsSoldInGroup(Brarovo.Front.Api.Data.Assortment.IProduct product, HashSet<System.Guid> groupSectionIds)
        {
            // A null section list counts as not sold in the group.
            var sections = this.pluginContext.TryGetIncludedInMenuSectionsByProduct(product);
            return sections != null && sections.Any(s => groupSectionIds.Contains(s.Id));
        }
    }
}
