/*
 * Migration 1 creates the menu item product info table and skips creation when the table already
 * exists, so running it again changes nothing.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations.Migrations;

[MigrationNumber(1)]
internal sealed class CreateMenuItemProductInfoTableMigration(ILog logger) : BaseMigration(logger)
{
    public override void Execute(KzAlcoholPluginStorageDataContext context)
    {
        if(!context.TableExists<MenuItemProductInfoEntityItem>())
        {
            context.CreateTable<MenuItemProductInfoEntityItem>();
        }
    }
}
