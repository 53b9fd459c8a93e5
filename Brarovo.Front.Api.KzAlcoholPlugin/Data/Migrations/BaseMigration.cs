/*
 * Base type for schema migrations: each subclass applies its change to the storage context in
 * Execute and declares its order through MigrationNumberAttribute on its own class.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations
{
  internal abstract class BaseMigration
  {
    protected readonly ILog Logger;

    public abstract void Execute(KzAlcoholPluginStorageDataContext context);

    protected BaseMigration(ILog logger)
    {
      Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public int GetMigrationNumber()
    {
      // Reads the attribute from the concrete type only, so a class without its own attribute
      // reports -1.
      return (GetType().GetCustomAttributes(typeof(MigrationNumberAttribute), false).FirstOrDefault() as MigrationNumberAttribute)?.MigrationNumber ?? -1;
    }
  }
}
