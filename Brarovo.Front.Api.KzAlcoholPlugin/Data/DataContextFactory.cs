/*
 * Builds data contexts for a SQLite file given by its full path. Connection strings are cached per
 * path, and every context shares one mapping schema that is built on the first Create call and
 * stores Guid values as lowercase text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Data
{
	internal sealed class DataContextFactory : IDataContextFactory
	{
		private ILog _logger;
		private readonly Lazy<MappingSchema> schema;
		private readonly Dictionary<string, string> cache;

		public DataContextFactory(ILog logger)
		{
			_logger = logger;
			schema = new Lazy<MappingSchema>(CreateMappingSchema);
			cache = new Dictionary<string, string>();
		}

		public KzAlcoholPluginStorageDataContext Create(string databaseFileFullPath)
		{
			// Paths are compared exactly as given, so two spellings of the same file get separate
			// cache entries.
			if (!cache.TryGetValue(databaseFileFullPath, out var conStr))
			{
				conStr = new SQLiteConnectionStringBuilder {
					DataSource = databaseFileFullPath
				}.ConnectionString;

				cache.Add(databaseFileFullPath, conStr);
			}

			return new KzAlcoholPluginStorageDataContext(conStr, schema.Value, _logger);
		}

		private static MappingSchema CreateMappingSchema()
		{
			var result = new MappingSchema();

			// Guids map to NVarChar and are converted with ToString().ToLower(), giving the
			// 36-character hyphenated form in lowercase. A null Guid? becomes a null parameter or
			// a null string.
			result.SetDataType(typeof(Guid), DataType.NVarChar);
			result.SetDataType(typeof(Guid?), DataType.NVarChar);
			result.SetConvertExpression<Guid, DataParameter>(g => new DataParameter {
				Value = g.ToString().ToLower(),
				DataType = DataType.NVarChar
			});
			result.SetConvertExpression<Guid?, DataParameter>(g => new DataParameter {
				Value = g.HasValue ? g.Value.ToString().ToLower() : null,
				DataType = DataType.NVarChar
			});
			result.SetConvertExpression<Guid, string>(g => g.ToString().ToLower());
			result.SetConvertExpression<Guid?, string>(g => g == null ? null : g.Value.ToString().ToLower());

			return result;
		}
	}
}
