/*
 * Empty migration numbered 0; the runner executes only numbers above 0, so it never runs.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations.Migrations;

[MigrationNumber(0)]
internal sealed class MigrationTemplate : BaseMigration
{
    public MigrationTemplate(ILog log) : base(log)
    {
    }

    public override void Execute(KzAlcoholPluginStorageDataContext context)
    {

    }
}
