/*
 * Migration 2 creates the opened containers table if it is missing, then adds a unique index on
 * MarkingCode if that index is absent. The index makes the database reject a second row with the
 * same marking code.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations.Migrations;

[MigrationNumber(2)]
internal sealed class CreateOpenedContainersMigration(ILog logger) : BaseMigration(logger)
{
    public override void Execute(KzAlcoholPluginStorageDataContext context)
    {
        if(!context.TableExists<OpenedContainerEntityItem>())
        {
            context.CreateTable<OpenedContainerEntityItem>();
        }

        if(!context.IndexExists("UX_OpenedContainers_MarkingCode"))
        {
            string tableName = context.GetTableName<OpenedContainerEntityItem>();
            context.Execute($"CREATE UNIQUE INDEX UX_OpenedContainers_MarkingCode ON {tableName} (MarkingCode)");
        }
    }
}
