using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using IDataContext = LinqToDB.IDataContext;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions;

internal static class DataContextExtensions
{
    /// <summary>
    /// Throws ArgumentException through GetTableName when T carries no TableAttribute.
    /// </summary>
    public static bool TableExists<T>(this DataConnection connection)
    {
        return TableExists(connection, GetTableName(typeof(T)));
    }

    public static bool TableExists(this DataConnection connection, string tableName)
    {
        // COUNT(*) always yields one row, so FirstOrDefault returns the count and anything above
        // zero means the table exists. The = comparison uses SQLite's default binary collation, so
        // here the name must match case exactly, unlike the column checks.
        return connection
            .Query<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @tableName",
                new DataParameter("@tableName", tableName))
            .FirstOrDefault() > 0;
    }

    public static bool IndexExists(this DataConnection connection, string indexName)
    {
        return connection
            .Query<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name = @indexName",
                new DataParameter("@indexName", indexName))
            .FirstOrDefault() > 0;
    }

    /// <summary>
    /// Every option is null or None, so linq2db takes the table name, schema and nullability from
    /// T's mapping.
    /// </summary>
    public static ITable<T> CreateTable<T>(this IDataContext dataContext)
    {
        return dataContext.CreateTable<T>(new CreateTableOptions(
            StatementHeader: null,
            StatementFooter: null,
            DatabaseName: null,
            ServerName: null,
            SchemaName: null,
            TableName: null,
            TableOptions: TableOptions.None,
            DefaultNullable: LinqToDB.SqlQuery.DefaultNullable.None
        ));
    }

    public static void AddColumn<T>(this DataConnection context, ILog logger, string columnName,
        SqlDbType sqlType, string defaultValue = null)
    {
        AddColumn(context, logger, GetTableName(typeof(T)), columnName, sqlType, defaultValue);
    }

    public static void AddColumn(this DataConnection context, ILog logger, string tableName,
        string columnName, SqlDbType sqlType, string defaultValue = null)
    {
        var existingColumns = context.Query<dynamic>("PRAGMA table_info('" + (tableName ?? "").Replace("'", "''") + "')").ToList();
        // SQLite column names ignore case, so "orderNumber" finds an existing "OrderNumber".
        var columnExists = existingColumns.Any(r => string.Equals((string)r.name, columnName, StringComparison.OrdinalIgnoreCase));

        if (columnExists)
        {
            logger.Info("Table: " + tableName + " with column: " + columnName + " already exists, exiting execution!");
            return;
        }

        // Types not listed in the map fall back to NVARCHAR(4000); for example, SqlDbType.Bit
        // becomes INTEGER.
        var columnType = GetColumnSqliteType(sqlType);
        // With a default, the column is added as NOT NULL, which SQLite accepts only when a
        // default exists to fill the current rows. defaultValue is spliced in as raw SQL, so a
        // text default must carry its own quotes, as in "'none'"; a number such as "0" needs none.
        // Without a default, the column is nullable.
        context.Execute(defaultValue != null
            ? "ALTER TABLE " + tableName + " ADD COLUMN [" + columnName + "] " + columnType + " NOT NULL DEFAULT " +
              defaultValue
            : "ALTER TABLE " + tableName + " ADD COLUMN [" + columnName + "] " + columnType);
        logger.Info("Success");
    }

    public static void AlterColumn<T>(this DataConnection connection, ILog logger, string columnName,
        string newColumnDefinition)
    {
        AlterColumn(connection, logger, GetTableName(typeof(T)), columnName, newColumnDefinition);
    }

    public static void AlterColumn(this DataConnection connection, ILog logger, string tableName,
        string columnName, string newColumnDefinition)
    {
        // Turning foreign keys off stops the drop of the renamed table from firing foreign key
        // checks or actions on referencing tables during the rebuild.
        connection.Execute("PRAGMA journal_mode = WAL;");
        connection.Execute("PRAGMA synchronous = NORMAL;");
        connection.Execute("PRAGMA foreign_keys = OFF;");

        using var transaction = connection.BeginTransaction();
        try
        {
            var tableInfo = connection.Query<dynamic>("PRAGMA table_info('" + (tableName ?? "").Replace("'", "''") + "')").ToList();
            // This throws when no column matches columnName. Like the rebuild loop below, it
            // matches the name ignoring case.
            if (!IsColumnRequireAltering(tableInfo, columnName, newColumnDefinition))
            {
                logger.Info("Table: " + tableName + " with column: " + columnName +
                            " does not require altering, exiting execution!");
                transaction.Rollback();
                return;
            }

            // createColumns collects definitions for the new CREATE TABLE, and columnNames
            // collects the same quoted names in table order for the copy.
            var createColumns = new List<string>();
            var columnNames = new List<string>();

            foreach (var column in tableInfo)
            {
                string columnNameInDb = column.name.ToString();
                columnNames.Add($"\"{columnNameInDb}\"");

                if (columnNameInDb.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    // The target column takes newColumnDefinition verbatim, so its old type,
                    // constraints and default are not carried over.
                    createColumns.Add("\"" + columnNameInDb + "\" " + newColumnDefinition);
                }
                else
                {
                    var type = column.type.ToString();
                    // pk is the column's 1-based position in the primary key, so any value above
                    // zero marks a key column.
                    var isPrimaryKey = (long)column.pk > 0 ? " PRIMARY KEY" : "";
                    var isNotNull = (long)column.notnull > 0 ? " NOT NULL" : "";
                    // dflt_value holds the default's SQL text, so it is appended unchanged, for
                    // example 0 or 'x'.
                    var defaultValue = column.dflt_value != null ? string.Format(" DEFAULT {0}", column.dflt_value) : "";
                    // An INTEGER primary key is written bare as INTEGER PRIMARY KEY, which SQLite
                    // treats as the rowid alias, so the copied ids keep their values.
                    if (isPrimaryKey != "" && type.ToUpper() == "INTEGER")
                    {
                        createColumns.Add("\"" + columnNameInDb + "\" INTEGER PRIMARY KEY");
                    }
                    else
                    {
                        createColumns.Add("\"" + columnNameInDb + "\" " + type + isPrimaryKey + isNotNull + defaultValue);
                    }
                }
            }

            var columnList = string.Join(", ", createColumns);
            var columnNamesList = string.Join(", ", columnNames);
            // The {1:N} format prints the GUID as 32 hex digits without dashes, giving each call
            // its own temporary name.
            var tempTableName = string.Format("temp_{0}_{1:N}", tableName, Guid.NewGuid());

            // The steps run in order: rename the old table, create the new one under the original
            // name, copy every column by name, then drop the old table. Because all four run in
            // the transaction, a failure at any step rolls back to the original table.
            connection.Execute("ALTER TABLE \"" + tableName + "\" RENAME TO \"" + tempTableName + "\"");
            connection.Execute("CREATE TABLE \"" + tableName + "\" (" + columnList + ")");
            connection.Execute("INSERT INTO \"" + tableName + "\" (" + columnNamesList + ") SELECT " + columnNamesList + " FROM \"" + tempTableName + "\"");
            connection.Execute("DROP TABLE \"" + tempTableName + "\"");

            transaction.Commit();
            logger.Info("Success");
        }
        catch (Exception ex)
        {
            // The rollback comes before the rethrow, and the original exception is kept as
            // InnerException.
            transaction.Rollback();
            throw new Exception("Error SQLite: " + ex.Message, ex);
        }
        finally
        {
            // Runs after the commit or rollback, since the pragma does nothing inside a
            // transaction, so a skipped or failed rebuild turns foreign keys back on too.
            connection.Execute("PRAGMA foreign_keys = ON;");
        }
    }

    public static void RemoveColumn<T>(this DataConnection context, string columnName)
    {
        RemoveColumn(context, GetTableName(typeof(T)), columnName);
    }

    public static void RemoveColumn(this DataConnection context, string tableName, string columnName)
    {
        var columnSql = context.Query<dynamic>("PRAGMA table_info('" + (tableName ?? "").Replace("'", "''") + "')");
        // Unlike AddColumn, a missing column returns silently with nothing logged.
        var columnExists = columnSql.Any(r => string.Equals((string)r.name, columnName, StringComparison.OrdinalIgnoreCase));
        if (!columnExists)
        {
            return;
        }

        context.Execute("ALTER TABLE " + tableName + " DROP COLUMN [" + columnName + "]");
    }

    public static string GetTableName<T>(this IDataContext dataContext)
    {
        return GetTableName(typeof(T));
    }

    /// <summary>
    /// Only an attribute declared on the type itself counts, because inherit is false, so a
    /// subclass of a mapped class throws.
    /// </summary>
    private static string GetTableName(Type type)
    {
        var tableAttr =
            type.GetCustomAttributes(typeof(LinqToDB.Mapping.TableAttribute), false).FirstOrDefault() as
                LinqToDB.Mapping.TableAttribute;
        if (tableAttr == null)
        {
            throw new ArgumentException("Type " + type.FullName + " has no attribute " +
                                        typeof(LinqToDB.Mapping.TableAttribute).FullName + ".");
        }

        // A TableAttribute without a Name maps to the class name, as linq2db names the table.
        return tableAttr.Name ?? type.Name;
    }

    private static string GetColumnSqliteType(SqlDbType sqlType)
    {
        return sqlType switch
        {
            SqlDbType.Int => "INTEGER",
            SqlDbType.BigInt => "INT64",
            SqlDbType.Bit => "INTEGER",
            SqlDbType.Decimal => "DECIMAL(29,4)",
            SqlDbType.Float => "FLOAT",
            SqlDbType.Real => "REAL",
            SqlDbType.DateTime => "DATETIME",
            SqlDbType.NVarChar => "NVARCHAR(4000)",
            SqlDbType.NText => "NTEXT",
            SqlDbType.VarChar => "VARCHAR(4000)",
            _ => "NVARCHAR(4000)",
        };
    }

    /// <summary>
    /// Compares only the first word of the new definition with the stored type, plus whether NOT
    /// NULL appears. For example, a nullable TEXT column against "TEXT NOT NULL DEFAULT ''" has
    /// matching types but notnull 0 versus a required true, so the method returns true. Differences
    /// in default or primary key are ignored.
    /// </summary>
    private static bool IsColumnRequireAltering(List<dynamic> columnsRaw, string columnName,
        string newColumnDefinition)
    {
        var currentColumnDef = columnsRaw.FirstOrDefault(c => string.Equals((string)c.name, columnName, StringComparison.OrdinalIgnoreCase));
        if (currentColumnDef == null)
        {
            throw new InvalidOperationException("Column '" + columnName + "' not found");
        }

        string definitionRaw = ((string)currentColumnDef.type).Trim();
        // SQLite returns integers as 64-bit values, so notnull is read as long.
        bool isNotNull = (long)currentColumnDef.notnull == 1;

        var newColumnSqliteType =
            newColumnDefinition.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList().FirstOrDefault() ?? "";
        var newRequiredNotNull = newColumnDefinition.ToUpper().Contains("NOT NULL");

        return !definitionRaw.Equals(newColumnSqliteType, StringComparison.OrdinalIgnoreCase) ||
               isNotNull != newRequiredNotNull;
    }
}
