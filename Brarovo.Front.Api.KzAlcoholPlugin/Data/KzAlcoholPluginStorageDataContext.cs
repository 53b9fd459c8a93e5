/*
 * Provides the plugin's SQLite storage over linq2db: a single-row schema version record, a
 * key/value nomenclature sync state, the menu product list and opened-container records whose
 * marking codes move between NotWrittenOff, ReservedForFirstReceipt and Fiscalized. Every public
 * method except TryInsertOpenedContainer runs its query inside ExecuteDatabaseOperation, which
 * logs the message and rethrows any failure as a DataException holding the original as its inner
 * exception. TryInsertOpenedContainer instead turns SQLite constraint failures into false. Within
 * this class, a container reserved by TryReserveEarliestNotWrittenOff leaves that state only
 * through MarkFiscalized, ReleaseReservation or ReleaseStaleReservations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data
{
  internal sealed class KzAlcoholPluginStorageDataContext : DataConnection
  {
    private readonly ILog logger;

    /// <summary>
    /// Holds one row, identified by VersionDbEntityItem.VersionDbRowId; every version method
    /// filters on that key.
    /// </summary>
    private ITable<VersionDbEntityItem> VersionDb => this.GetTable<VersionDbEntityItem>();

    private ITable<MenuItemProductInfoEntityItem> MenuItemProductInfos => this.GetTable<MenuItemProductInfoEntityItem>();

    private ITable<OpenedContainerEntityItem> OpenedContainers => this.GetTable<OpenedContainerEntityItem>();

    private ITable<NomenclatureSyncStateEntityItem> NomenclatureSyncStates => this.GetTable<NomenclatureSyncStateEntityItem>();

    /// <summary>
    /// Each instance uses the System.Data.SQLite provider and the caller's mapping schema, so table
    /// and column names come from that schema.
    /// </summary>
    public KzAlcoholPluginStorageDataContext(string connectionString, MappingSchema mappingSchema, ILog logger)
      : base(new DataOptions().UseSQLite(connectionString, SQLiteProvider.System).UseMappingSchema(mappingSchema))
    {
      this.logger = logger;
    }

    public IReadOnlyCollection<MenuItemProductInfoEntityItem> GetMenuItemProductInfos()
    {
      // Reads the whole table; an empty table gives an empty list rather than null.
      return this.ExecuteDatabaseOperation(() => this.MenuItemProductInfos.ToList());
    }

    public IReadOnlyCollection<OpenedContainerEntityItem> GetOpenedContainers()
    {
      return this.ExecuteDatabaseOperation(() => this.OpenedContainers.ToList());
    }

    public void AddVersionDb(int migrationMaxNumber)
    {
      // Inserts only when no row exists, so a fresh database is stamped with the highest known
      // migration number, while an existing one keeps its stored number, which is just logged.
      this.ExecuteDatabaseOperation(() =>
      {
        var versionDbEntityItem = (from x in this.VersionDb
                                   where x.Key == VersionDbEntityItem.VersionDbRowId
                                   select x).SingleOrDefault();
        if (versionDbEntityItem != null)
        {
          logger.Info($"Current migration number in db: {versionDbEntityItem.Number}");
        }
        else
        {
          this.Insert(new VersionDbEntityItem(migrationMaxNumber));
        }
      });
    }

    public void UpdateVersionDb(int migrationNumber)
    {
      // Updates in place without inserting: if the version row is missing, no row changes and no
      // error is raised. The timestamp is local time from DateTime.Now.
      this.ExecuteDatabaseOperation(() =>
      {
        (from item in this.VersionDb
         where item.Key == VersionDbEntityItem.VersionDbRowId
         select item).Set(x => x.Number, migrationNumber).Set(x => x.DateTime, DateTime.Now).Update();
      });
    }

    public int GetVersionDb()
    {
      return this.ExecuteDatabaseOperation(() =>
      {
        VersionDbEntityItem versionDbEntityItem = (from x in this.VersionDb
                                                   where x.Key == VersionDbEntityItem.VersionDbRowId
                                                   select x).SingleOrDefault();
        // A missing row reads as version 0.
        return versionDbEntityItem == null ? 0 : versionDbEntityItem.Number;
      });
    }

    public Guid? GetLastSyncedTerminalsGroupId()
    {
      // Gives null both when the key has no row and when the stored value is null; more than one
      // row for the key makes SingleOrDefault throw, surfacing as DataException.
      return this.ExecuteDatabaseOperation(() =>
        (from item in NomenclatureSyncStates where item.Key == NomenclatureSyncStateEntityItem.LastSyncedTerminalsGroupIdKey select item).SingleOrDefault()?.Value);
    }

    public void SetLastSyncedTerminalsGroupId(Guid? terminalsGroupId)
    {
      ExecuteDatabaseOperation(() =>
      {
        var existing = (from item in NomenclatureSyncStates
                        where item.Key == NomenclatureSyncStateEntityItem.LastSyncedTerminalsGroupIdKey
                        select item).SingleOrDefault();
        // Insert-or-update in two steps: insert when the key row is missing, otherwise overwrite
        // only its Value.
        if (existing == null)
        {
          this.Insert(new NomenclatureSyncStateEntityItem(NomenclatureSyncStateEntityItem.LastSyncedTerminalsGroupIdKey, terminalsGroupId));
          return;
        }

        (from item in NomenclatureSyncStates
         where item.Key == NomenclatureSyncStateEntityItem.LastSyncedTerminalsGroupIdKey
         select item)
          .Set(item => item.Value, terminalsGroupId)
          .Update();
      });
    }

    public void UpdateMenuItemProductInfos(IReadOnlyCollection<MenuItemProductInfoEntityItem> newProducts)
    {
      this.ExecuteDatabaseOperation(() =>
      {
        // All inserts, updates and the delete share one transaction; an exception skips Commit, so
        // the transaction is disposed uncommitted.
        using (var transaction = this.BeginTransaction())
        {
          // ToDictionary throws if the stored table holds two rows with the same ProductId.
          var existingProductsDictionary = this.MenuItemProductInfos.ToDictionary(i => i.ProductId);
          // Products referenced by any opened container are kept even when absent from the new
          // list.
          var openedProductIds = new HashSet<Guid>(OpenedContainers.Select(i => i.ProductId));
          var actualKeys = new HashSet<Guid>();
          foreach (var menuItemProductInfo in newProducts)
          {
            var productId = menuItemProductInfo.ProductId;
            // Repeated ProductIds in the input are skipped after the first, so the first
            // occurrence wins.
            if (!actualKeys.Add(productId))
            {
              continue;
            }

            if (existingProductsDictionary.ContainsKey(productId))
            {
              this.Update(menuItemProductInfo);
            }
            else
            {
              this.Insert(menuItemProductInfo);
            }
          }
          // Example: stored A, B, C, an opened container for C, input A, D, A: A is updated once,
          // D inserted, the second A skipped, B deleted and C kept.
          var removedKeys = existingProductsDictionary.Where(i => !actualKeys.Contains(i.Key) && !openedProductIds.Contains(i.Key)).Select(i => i.Key).ToList();
          if (removedKeys.Count > 0)
            this.MenuItemProductInfos.Where(i => removedKeys.Contains(i.ProductId)).Delete();

          transaction.Commit();
        }
      });
    }

    public OpenedContainerEntityItem FindOpenedContainerByMarkingCode(string markingCode)
    {
      return this.ExecuteDatabaseOperation(() =>
      {
        // Returns null when no container has the code; more than one match throws and surfaces as
        // DataException.
        return OpenedContainers
          .SingleOrDefault(item => item.MarkingCode == markingCode);
      });
    }

    /// <summary>
    /// Атомарно забирает earliest-not-written-off тару выбранного продукта и помечает её как зарезервированную.
    /// Возвращает <c>null</c>, если таких тар нет. Сериализовано через транзакцию, чтобы две параллельные
    /// распечатки для одного товара не схватили одну и ту же тару (race condition до разрезервирования).
    /// </summary>
    public OpenedContainerEntityItem TryReserveEarliestNotWrittenOff(Guid productId, DateTime reservedAt)
    {
      return this.ExecuteDatabaseOperation(() =>
      {
        using var transaction = this.BeginTransaction();
        // Among this product's unreserved containers, the one opened first is chosen, so
        // containers are consumed in opening order.
        var candidate = OpenedContainers
          .Where(item => item.ProductId == productId && item.MarkingCodeStatus == MarkingCodeStatus.NotWrittenOff)
          .OrderBy(item => item.OpenedAt)
          .FirstOrDefault();
        // With no candidate the method returns before Commit; the using declaration still disposes
        // the transaction.
        if (candidate == null)
          return null;

        // Repeating the NotWrittenOff check in the update means a row whose status changed since
        // the select is left alone; zero rows then change and null is returned.
        var reservedRows = OpenedContainers
          .Where(item => item.Id == candidate.Id && item.MarkingCodeStatus == MarkingCodeStatus.NotWrittenOff)
          .Set(item => item.MarkingCodeStatus, MarkingCodeStatus.ReservedForFirstReceipt)
          .Set(item => item.ReservedAt, reservedAt)
          .Update();
        transaction.Commit();
        if (reservedRows == 0)
          return null;

        // The returned object is updated in memory to match the stored row, since the update
        // statement does not reload it.
        candidate.MarkingCodeStatus = MarkingCodeStatus.ReservedForFirstReceipt;
        candidate.ReservedAt = reservedAt;
        return candidate;
      });
    }

    /// <summary>
    /// Переводит резервированный КМ в фискализированный: ставит номер заказа и № чека фискальника,
    /// очищает <c>ReservedAt</c>.
    /// </summary>
    public void MarkFiscalized(string markingCode, int orderNumber, string firstFiscalReceiptNumber, DateTime fiscalizedAt)
    {
      this.ExecuteDatabaseOperation(() =>
      {
        // Only a code currently in ReservedForFirstReceipt changes; an unknown code or any other
        // status leaves the data untouched, with no error and the affected row count discarded.
        OpenedContainers
          .Where(item => item.MarkingCode == markingCode && item.MarkingCodeStatus == MarkingCodeStatus.ReservedForFirstReceipt)
          .Set(item => item.MarkingCodeStatus, MarkingCodeStatus.Fiscalized)
          .Set(item => item.OrderNumber, orderNumber)
          .Set(item => item.FirstFiscalReceiptNumber, firstFiscalReceiptNumber)
          .Set(item => item.FirstFiscalizedAt, fiscalizedAt)
          .Set(item => item.ReservedAt, (DateTime?)null)
          .Update();
      });
    }

    /// <summary>
    /// Снимает резервирование: возвращает КМ из <c>ReservedForFirstReceipt</c> в <c>NotWrittenOff</c>.
    /// Используется как рескью при неуспешной/аварийной печати; залипшие резервы снимает
    /// <see cref="ReleaseStaleReservations"/>.
    /// </summary>
    public void ReleaseReservation(string markingCode)
    {
      this.ExecuteDatabaseOperation(() =>
      {
        // The status guard makes a repeated release, or a release after fiscalization, change
        // nothing.
        OpenedContainers
          .Where(item => item.MarkingCode == markingCode && item.MarkingCodeStatus == MarkingCodeStatus.ReservedForFirstReceipt)
          .Set(item => item.MarkingCodeStatus, MarkingCodeStatus.NotWrittenOff)
          .Set(item => item.ReservedAt, (DateTime?)null)
          .Update();
      });
    }

    /// <summary>
    /// Снимает резервирование у тар, которые сидят в <c>ReservedForFirstReceipt</c> дольше
    /// указанного момента. Возвращает число освобождённых тар.
    /// </summary>
    public int ReleaseStaleReservations(DateTime olderThan)
    {
      return this.ExecuteDatabaseOperation(() =>
      {
        // Reserved rows with a null ReservedAt are never released here. The comparison is strict:
        // with olderThan set ten minutes before now, a fifteen-minute-old reservation is released,
        // while a five-minute-old one or one exactly ten minutes old is kept.
        return OpenedContainers
          .Where(item => item.MarkingCodeStatus == MarkingCodeStatus.ReservedForFirstReceipt
                    && item.ReservedAt != null
                    && item.ReservedAt < olderThan)
          .Set(item => item.MarkingCodeStatus, MarkingCodeStatus.NotWrittenOff)
          .Set(item => item.ReservedAt, (DateTime?)null)
          .Update();
      });
    }

    /// <summary>
    /// Пытается добавить новую запись об открытой таре. Возвращает <c>false</c>, если запись
    /// с таким <see cref="OpenedContainerEntityItem.MarkingCode"/> уже существует. Это служит
    /// защитой от дублирующих вызовов (например, при повторной печати после ошибки принтера).
    /// </summary>
    public bool TryInsertOpenedContainer(OpenedContainerEntityItem openedContainer)
    {
      // Not wrapped in ExecuteDatabaseOperation so that a constraint failure can become false; any
      // other error is logged and rethrown as DataException in the same way.
      try
      {
        this.Insert(openedContainer);
        return true;
      }
      catch (Exception ex) when (IsUniqueConstraintViolation(ex))
      {
        return false;
      }
      catch (Exception ex)
      {
        logger.ErrorFormat("Database operation failed: {0}", ex.Message);
        throw new DataException(PluginResources.DatabaseError, ex);
      }
    }

    /// <summary>
    /// Walks the whole InnerException chain, so a SQLite constraint error wrapped by another
    /// exception still counts.
    /// </summary>
    private static bool IsUniqueConstraintViolation(Exception exception)
    {
      for (var current = exception; current != null; current = current.InnerException)
      {
        if (current is System.Data.SQLite.SQLiteException sqliteEx
            && sqliteEx.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Logs only the exception message; the full exception survives as the inner exception of the
    /// DataException, whose own message comes from the plugin resources.
    /// </summary>
    private T ExecuteDatabaseOperation<T>(Func<T> func)
    {
      try
      {
        return func();
      }
      catch (Exception exc)
      {
        logger.ErrorFormat("Database operation failed: {0}", exc.Message);
        throw new DataException(PluginResources.DatabaseError, exc);
      }
    }

    /// <summary>
    /// Same wrapping as the generic overload, for operations without a result.
    /// </summary>
    private void ExecuteDatabaseOperation(Action action)
    {
      try
      {
        action();
      }
      catch (Exception exc)
      {
        logger.ErrorFormat("Database operation failed: {0}", exc.Message);
        throw new DataException(PluginResources.DatabaseError, exc);
      }
    }
  }
}
