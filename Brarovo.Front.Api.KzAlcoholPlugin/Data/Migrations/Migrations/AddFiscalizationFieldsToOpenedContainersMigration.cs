/*
 * Migration 3 adds the OrderNumber, FirstFiscalReceiptNumber, FirstFiscalizedAt and ReservedAt
 * columns to the opened containers table. The column names must match the nullable properties of
 * OpenedContainerEntityItem, which stay null until a container is reserved or fiscalized.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations.Migrations;

[MigrationNumber(3)]
internal sealed class AddFiscalizationFieldsToOpenedContainersMigration(ILog logger) : BaseMigration(logger)
{
    public override void Execute(KzAlcoholPluginStorageDataContext context)
    {
        context.AddColumn<OpenedContainerEntityItem>(Logger, "OrderNumber", System.Data.SqlDbType.Int);
        context.AddColumn<OpenedContainerEntityItem>(Logger, "FirstFiscalReceiptNumber", System.Data.SqlDbType.NVarChar);
        context.AddColumn<OpenedContainerEntityItem>(Logger, "FirstFiscalizedAt", System.Data.SqlDbType.DateTime);
        context.AddColumn<OpenedContainerEntityItem>(Logger, "ReservedAt", System.Data.SqlDbType.DateTime);
    }
}
