/*
 * Serializes nomenclature syncs so that at most one runs at a time. Both methods try to take the
 * single-slot semaphore without waiting. They return null when the slot is already held, which
 * lets callers tell a skipped run from a completed one. The slot is released in finally even when
 * the sync throws, and the exception still reaches the caller.
 */
using System;
using System.Threading;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class NomenclatureSyncCoordinator : INomenclatureSyncCoordinator
    {
        private readonly INomenclatureService nomenclatureService;
        private readonly IPluginContextAdapter pluginContext;
        private readonly IKzAlcoholPluginStorage pluginStorage;
        /// <summary>
        /// One slot, initially free. It is shared by both methods, so a full sync and a
        /// group-change sync also exclude each other.
        /// </summary>
        private readonly SemaphoreSlim semaphore;

        public NomenclatureSyncCoordinator(
            INomenclatureService nomenclatureService,
            IPluginContextAdapter pluginContext,
            IKzAlcoholPluginStorage pluginStorage)
        {
            this.nomenclatureService = nomenclatureService;
            this.pluginContext = pluginContext;
            this.pluginStorage = pluginStorage;
            this.semaphore = new SemaphoreSlim(1, 1);
        }

        public int? TrySynchronize()
        {
            // Wait(0) returns at once instead of blocking, so a caller arriving during a running
            // sync gets null immediately.
            if (!semaphore.Wait(0))
            {
                return null;
            }

            try
            {
                return this.nomenclatureService.SynchronizeNomenclature();
            }
            finally
            {
                semaphore.Release();
            }
        }

        public int? TrySynchronizeIfGroupChanged()
        {
            if (!semaphore.Wait(0))
            {
                return null;
            }

            try
            {
                Guid currentGroupId = pluginContext.GetHostTerminalsGroup().Id;
                Guid? lastSyncedGroupId = pluginStorage.GetLastSyncedTerminalsGroupId();

                // For example, with group A last synced and host group A, 0 is returned without
                // contacting the source. With host group B, or with no group recorded yet, a full
                // sync runs.
                if (lastSyncedGroupId.HasValue && currentGroupId == lastSyncedGroupId.Value)
                {
                    return 0;
                }

                return this.nomenclatureService.SynchronizeNomenclature();
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
