/*
 * Reads the locally stored nomenclature and refreshes it from the provider. GetNomenclature maps
 * each stored entity to a NomenclatureItemModel and returns a materialized list.
 * SynchronizeNomenclature pulls items from the provider, replaces the stored product infos,
 * records which terminals group they came from, and returns the number of items written.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class NomenclatureService : INomenclatureService
    {
        private readonly IAlcoholMarkingPluginNomenclatureProvider nomenclatureProvider;
        private readonly IKzAlcoholPluginStorage pluginStorage;
        private readonly ILog logger;

        public NomenclatureService(
            IAlcoholMarkingPluginNomenclatureProvider nomenclatureProvider,
            IKzAlcoholPluginStorage pluginStorage,
            ILog logger)
        {
            this.nomenclatureProvider = nomenclatureProvider;
            this.pluginStorage = pluginStorage;
            this.logger = logger;
        }

        public IReadOnlyCollection<NomenclatureItemModel> GetNomenclature()
        {
            return pluginStorage
                .GetNomenclature()
                .Select(NomenclatureItemModel.CreateFrom)
                .ToList();
        }

        public int SynchronizeNomenclature()
        {
            NomenclatureSourceResult sourceResult = nomenclatureProvider.GetNomenclatureItems();
            // When the source reported no products, the stored nomenclature and the last synced
            // group id are both left untouched and 0 is returned.
            if (!sourceResult.HadSourceProducts)
            {
                logger.Warn("Skipping the cache update because the server returned an empty list.");
                return 0;
            }

            List<Data.Entity.MenuItemProductInfoEntityItem> nomenclature = sourceResult.Items
                .Select(p => p.AsMenuItem())
                .ToList();

            pluginStorage.UpdateMenuItemProductInfos(nomenclature);
            // Written only after the items were stored, so an update that throws never leaves a
            // group id recorded for items that were not written.
            pluginStorage.SetLastSyncedTerminalsGroupId(sourceResult.TerminalsGroupId);

            logger.Info($"The nomenclature has been successfully synchronized. {nomenclature.Count} items have been uploaded.");

            return nomenclature.Count;
        }
    }
}
