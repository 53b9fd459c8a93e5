/*
 * Applies numbered schema migrations to the plugin database and records the version reached. The
 * constructor reads each migration's number and takes the highest as CurrentDbMigrationNumber.
 * RunMigrations compares that number with the version stored in the database. When the database is
 * behind, it runs every migration numbered above 0 in ascending order, not only the missing ones,
 * so each migration has to cope with a schema it already changed. A failed pass starts again from
 * the first migration, up to five passes, with a half-second pause between them.
 */
using System.Data;
using System.Threading;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations;

internal sealed class MigrationsRunner
{
    private const short RetryMigrationCount = 5;

    private readonly IPluginContextAdapter contextAdapter;
    private readonly IReadOnlyList<(int VersionNumber, BaseMigration Migration)> migrationsCache;
    private readonly ILog logger;
    private readonly TimeSpan waitTimeBeforeRetry;

    public MigrationsRunner(IPluginContextAdapter contextAdapter, IEnumerable<BaseMigration> migrations, ILog logger)
    {
        this.contextAdapter = contextAdapter;
        migrationsCache = migrations.Select(m => (m.GetMigrationNumber(), m)).ToList();
        this.logger = logger;
        // With no migrations the target is 0, so RunMigrations returns at once for any stored
        // version of 0 or more.
        CurrentDbMigrationNumber = migrationsCache.Count > 0 ? migrationsCache.Max(m => m.VersionNumber) : 0;
        waitTimeBeforeRetry = TimeSpan.FromMilliseconds(500);
    }

    public int CurrentDbMigrationNumber { get; }

    public void RunMigrations(KzAlcoholPluginStorageDataContext context)
    {
        logger.Info("Started data migration...");

        int currentDbVersion = context.GetVersionDb();
        if(currentDbVersion >= CurrentDbMigrationNumber)
        {
            logger.Info($"Database version ({currentDbVersion}) is already up to date with plugin version ({CurrentDbMigrationNumber}). Skipping migration.");
            return;
        }

        int attemptCount = 1;
        // This value is not reset between attempts, so after a failure it holds the number of the
        // last migration that completed, which may come from an earlier pass.
        int lastSuccessfulMigration = 0;
        IOrderedEnumerable<(int VersionNumber, BaseMigration Migration)> possibleMigrationsToExecute = migrationsCache
            .Where(m => m.VersionNumber > 0)
            .OrderBy(m => m.VersionNumber);
        while(attemptCount <= RetryMigrationCount)
        {
            try
            {
                foreach((int migrationNumber, BaseMigration migration) in possibleMigrationsToExecute)
                {
                    logger.Info($"Running migration: {migrationNumber}, name: {migration.GetType().Name}");

                    migration.Execute(context);
                    lastSuccessfulMigration = migrationNumber;
                }

                context.UpdateVersionDb(lastSuccessfulMigration);
                break;
            }
            catch(Exception mainException)
            {
                logger.Error($"Error while running data migration. Last successfully migrated version: {lastSuccessfulMigration}");
                ++attemptCount;
                // After the fifth failed pass, the reached version is saved if possible, the host
                // shows an error message, and a DataException goes up to the caller.
                if(attemptCount > RetryMigrationCount)
                {
                    string updateVersionError = string.Empty;
                    try
                    {
                        context.UpdateVersionDb(lastSuccessfulMigration);
                    }
                    catch(Exception additionalError)
                    {
                        logger.Error($"Error while updating migration number: {lastSuccessfulMigration} in VersionDb.");
                        updateVersionError = additionalError.Message;
                    }

                    logger.Error("Data migration with retry failed!");
                    logger.Error(string.Join(Environment.NewLine, mainException.Message, updateVersionError), mainException);
                    contextAdapter.AddErrorMessage(PluginResources.DatabaseMigrationError, PluginResources.PluginName);
                    throw new DataException(PluginResources.DatabaseMigrationError);
                }
                else
                {
                    logger.Info($"Retrying to migrate data: {attemptCount} time");
                    Thread.Sleep(waitTimeBeforeRetry);
                }
            }
        }
    }
}
