/*
 * Keeps the plugin's SQLite database file in the folder supplied by the host and opens a fresh
 * data context for each call, disposing it when the call returns. Initialize must run first. If
 * the file is absent, it creates it with a version table set to 0, then runs migrations under a
 * process-wide lock. On a DataException it copies the file aside, deletes it and tries once more.
 * A failure is logged and reported to the host instead of thrown, and IsStorageAvailable stays
 * false. Only GetCurrentDbVersion checks that flag; the other public methods forward straight to
 * the matching data-context method.
 */
using LinqToDB;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data
{
    internal sealed class KzAlcoholPluginStorage : IKzAlcoholPluginStorage
    {
        private const string DbName = "KzAlcoholMarkingPluginStorage";
        private const string SqliteDbExtension = ".sqlite";

        /// <summary>
        /// Static, so creation and migration are serialized across every instance in the process,
        /// not just this one.
        /// </summary>
        private static readonly object SyncDbCreation = new object();
        private const string DbFileName = DbName + SqliteDbExtension;

        private readonly IPluginContextAdapter contextAdapter;
        private readonly IDataContextFactory dataContextFactory;

        private readonly string storageFolderPath;
        private readonly string databaseFileFullPath;
        private readonly ILog logger;
        private readonly MigrationsRunner migrationsRunner;

        /// <summary>
        /// Starts false. It becomes true only after creation and migrations both finish, and is set
        /// back to false when Initialize catches a failure.
        /// </summary>
        public bool IsStorageAvailable { get; private set; }

        public KzAlcoholPluginStorage(IPluginContextAdapter contextAdapter, IDataContextFactory dataContextFactory, MigrationsRunner migrationsRunner, ILog logger)
        {
            string rootFolderPath = contextAdapter.GetDataStorageDirectoryPath();
            // Rejects a null, empty or whitespace path before any field is assigned; the exception
            // message is the parameter name, not the path.
            if (string.IsNullOrWhiteSpace(rootFolderPath)) throw new ArgumentException(nameof(rootFolderPath));

            this.contextAdapter = contextAdapter;
            this.dataContextFactory = dataContextFactory;

            this.storageFolderPath = rootFolderPath;
            this.logger = logger;
            // For example, a root of C:\Data gives C:\Data\KzAlcoholMarkingPluginStorage.sqlite;
            // every context and the backup logic use this path.
            this.databaseFileFullPath = Path.Combine(this.storageFolderPath, DbFileName);
            this.migrationsRunner = migrationsRunner;
        }

        public void Initialize()
        {
            // The outer catch takes whatever escapes the first attempt, the backup or the retry.
            // This includes a second DataException and the IOException rethrown by the backup
            // step.
            try
            {
                try
                {
                    this.CreateOrUpdateDatabase();
                }
                catch (DataException)
                {
                    // Only a DataException triggers recovery, and only one retry is made. If the
                    // retry fails, the outer handler deals with it.
                    this.BackupAndDeleteCorruptedDb();
                    this.CreateOrUpdateDatabase();
                }
            }
            catch (Exception exception)
            {
                this.IsStorageAvailable = false;
                this.logger.Error("KZ storage initialization failed: " + exception.Message);
                // The host sees a DataException's own message; any other exception is reported
                // with the generic database error text.
                contextAdapter.AddErrorMessage(
                    exception is DataException dataException ? dataException.Message : PluginResources.DatabaseError,
                    PluginResources.PluginName);
            }
        }

        public int GetCurrentDbVersion()
        {
            // Returns 0 without touching the file, which is the same value CreateDatabase writes
            // into a brand-new database.
            if (!this.IsStorageAvailable)
            {
                return 0;
            }

            using (var dataContext = this.GetDataContext())
            {
                return dataContext.GetVersionDb();
            }
        }

        public IReadOnlyCollection<MenuItemProductInfoEntityItem> GetNomenclature()
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.GetMenuItemProductInfos();
            }
        }

        public void UpdateMenuItemProductInfos(IReadOnlyCollection<MenuItemProductInfoEntityItem> newProducts)
        {
            using (var dataContext = this.GetDataContext())
            {
                dataContext.UpdateMenuItemProductInfos(newProducts);
            }
        }

        public Guid? GetLastSyncedTerminalsGroupId()
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.GetLastSyncedTerminalsGroupId();
            }
        }

        public void SetLastSyncedTerminalsGroupId(Guid? terminalsGroupId)
        {
            using (var dataContext = this.GetDataContext())
            {
                dataContext.SetLastSyncedTerminalsGroupId(terminalsGroupId);
            }
        }

        public bool TryAddOpenedContainer(OpenedContainerEntityItem openedContainer)
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.TryInsertOpenedContainer(openedContainer);
            }
        }

        public IReadOnlyCollection<OpenedContainerEntityItem> GetOpenedContainers()
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.GetOpenedContainers();
            }
        }

        public OpenedContainerEntityItem FindOpenedContainerByMarkingCode(string markingCode)
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.FindOpenedContainerByMarkingCode(markingCode);
            }
        }

        public OpenedContainerEntityItem TryReserveEarliestNotWrittenOff(Guid productId, DateTime reservedAt)
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.TryReserveEarliestNotWrittenOff(productId, reservedAt);
            }
        }

        public void MarkFiscalized(string markingCode, int orderNumber, string firstFiscalReceiptNumber, DateTime fiscalizedAt)
        {
            using (var dataContext = this.GetDataContext())
            {
                dataContext.MarkFiscalized(markingCode, orderNumber, firstFiscalReceiptNumber, fiscalizedAt);
            }
        }

        public void ReleaseReservation(string markingCode)
        {
            using (var dataContext = this.GetDataContext())
            {
                dataContext.ReleaseReservation(markingCode);
            }
        }

        public int ReleaseStaleReservations(DateTime olderThan)
        {
            using (var dataContext = this.GetDataContext())
            {
                return dataContext.ReleaseStaleReservations(olderThan);
            }
        }

        /// <summary>
        /// Each call builds a new context bound to the same file, so the caller owns it and must
        /// dispose it, as every method here does with using.
        /// </summary>
        internal KzAlcoholPluginStorageDataContext GetDataContext()
        {
            return this.dataContextFactory.Create(this.databaseFileFullPath);
        }

        #region Private

        private void CreateOrUpdateDatabase()
        {
            lock (SyncDbCreation)
            {
                // The version table must exist before the migrations run against it, so creation
                // comes first inside the same lock.
                this.CreateDatabase();
                this.ProceedDataMigration();
            }

            // Reached only if both steps returned without throwing; this is done outside the lock.
            this.IsStorageAvailable = true;
            this.logger.Info($"KZ storage initialized successfully at: {this.databaseFileFullPath}");
        }

        private void CreateDatabase()
        {
            using (var dataContext = this.GetDataContext())
            {
                // Only the file's existence decides creation. An existing file is left as it is,
                // and only a missing one gets the version table with version 0.
                if (File.Exists(this.databaseFileFullPath))
                    return;

                this.logger.Info("Creating db...");
                dataContext.CreateTable<VersionDbEntityItem>();
                dataContext.AddVersionDb(0);
            }
        }

        private void ProceedDataMigration()
        {
            using (var dataContext = this.GetDataContext())
            {
                // Logs the migration number reported by the runner before the migrations execute.
                this.logger.Info($"Current plugin migration number: {this.migrationsRunner.CurrentDbMigrationNumber}");
                migrationsRunner.RunMigrations(dataContext);
            }
        }

        private void BackupAndDeleteCorruptedDb()
        {
            this.logger.Error("The database is corrupted!");

            // With no file there is nothing to save, so the method returns normally and the retry
            // creates a fresh database.
            if (!File.Exists(this.databaseFileFullPath))
            {
                this.logger.Warn("There is no database file to back up.");
                return;
            }

            string backupFileName = this.GenerateBackupFileName();
            string backupFileFullPath = Path.Combine(this.storageFolderPath, backupFileName);

            this.logger.Info("Creating database backup: " + backupFileFullPath);
            // File.Copy is called without overwrite and throws if the target exists. The random
            // name segment keeps collisions unlikely, and any failure here reaches Initialize's
            // outer catch.
            File.Copy(this.databaseFileFullPath, backupFileFullPath);

            try
            {
                File.Delete(this.databaseFileFullPath);
            }
            catch (IOException ex)
            {
                this.logger.Warn("Cannot delete original database: " + this.databaseFileFullPath + ". Error: " + ex.Message);
                // If the original cannot be removed, the new copy is deleted so no stray backup
                // remains. The exception is then rethrown, so the retry is skipped and Initialize
                // reports the failure.
                File.Delete(backupFileFullPath);
                throw;
            }

            this.logger.Info("A backup copy of the database has been created.");
        }

        private string GenerateBackupFileName()
        {
            // The sortable "s" pattern yyyy-MM-ddTHH:mm:ss contains '-', ':' and 'T'. Keeping only
            // digits leaves 14 characters, so the name becomes those digits, an underscore, a
            // random segment and the .corrupted suffix.
            var invalidFileNameDigits = DateTime.Now.ToString("s");
            var validFileNameDigits = new string(invalidFileNameDigits.Where(c => char.IsDigit(c)).ToArray());
            return $"{validFileNameDigits}_{Path.GetRandomFileName()}.corrupted";
        }
        #endregion
    }
}
