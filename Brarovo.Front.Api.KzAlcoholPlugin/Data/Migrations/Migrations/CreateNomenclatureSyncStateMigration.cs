/*
 * Migration 4 creates the nomenclature sync state key-value table if it is absent; an existing
 * table is left as it is, so reruns change nothing.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations.Migrations;

[MigrationNumber(4)]
internal sealed class CreateNomenclatureSyncStateMigration(ILog logger) : BaseMigration(logger)
{
    public override void Execute(KzAlcoholPluginStorageDataContext context)
    {
        if(!context.TableExists<NomenclatureSyncStateEntityItem>())
        {
            context.CreateTable<NomenclatureSyncStateEntityItem>();
        }
    }
}
