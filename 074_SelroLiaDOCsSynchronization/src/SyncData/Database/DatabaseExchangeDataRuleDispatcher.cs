/*
 * Links a synchronization rule to an external database. It resolves the rule's connection string,
 * asking on the client for any placeholder values, then loads the database schema once and caches
 * it. Structure queries (tables, fields, relations, hierarchy groups) are answered from that
 * cached schema. GetDatabaseSchema loads under a lock and records the outcome on the callback's
 * Tag, so one callback reuses a loaded schema or a failure instead of reconnecting. The cached
 * connection parameters and schema are cleared by Reload, which runs on reload and at the end of a
 * run. During an exchange, GetExternalConnection builds a DatabaseAdapter from a DatabaseRequest
 * kept in the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.Database.SyncData.Database;
using SelroLia.DOCs.Synchronization.Resources.Strings;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.Synchronization.SyncData.Exceptions;
using SelroLia.DOCs.Synchronization.SyncData.Rules;
using SelroLia.DOCs.Synchronization.Web;
using SelroLia.DOCs.Synchronization.Xml;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	public class DatabaseExchangeDataRuleDispatcher : MasterDataBindingDispatcher, IDatabaseExchangeDataRuleDispatcher
	{
		/// <summary>
		/// File extensions that CanOnlyRead and CanSetUnknownExternalStructure treat as read-only
		/// sources. The set ignores case, so "CSV" matches "csv".
		/// </summary>
		private static readonly HashSet<string> _readOnlyFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "dbf", "csv", "txt" };
		/// <summary>
		/// Filled by FillConnectionParameters and cleared by Reload.
		/// </summary>
		private DatabaseConnectionParameters _connectionParameters;
		/// <summary>
		/// Stays null until GetDatabaseSchema succeeds, and becomes null again after Reload. It is
		/// written under _databaseSchemaSync, but the other members read it without the lock.
		/// </summary>
		private DatabaseInfo _databaseSchema;
		private readonly object _databaseSchemaSync = new object();
		/// <summary>
		/// Built on the first call to FillConnectionString and reused after that.
		/// </summary>
		private Regex _connectionStringRegex;

		public DatabaseExchangeDataRuleDispatcher(ServerConnection connection, IDatabaseExchangeDataRule structure) : base(connection, structure) { }

		public new IDatabaseExchangeDataRule Structure => (IDatabaseExchangeDataRule)base.Structure;

		public override ExternalDataPlatform ExternalDataPlatform => ExternalDataPlatform.Database;

		public bool IsSchemaLoaded => _databaseSchema != null;

		public string SchemaName => _databaseSchema?.Name;

		/// <summary>
		/// Uses the first source that is available: the loaded schema, then the cached connection
		/// parameters, then the raw connection string. With none of them it returns null.
		/// </summary>
		public override string DefaultFileExtension
		{
			get
			{
				string extension = null;
				if (_databaseSchema != null)
				{
					extension = _databaseSchema.FileExtension;
				}
				else if (_connectionParameters != null)
				{
					extension = _connectionParameters.GetFileExtensionDataSource();
				}
				else if (Structure.ConnectionString != null)
				{
					extension = ConnectionStringParameters.GetFileExtensionDataSource(Structure.ConnectionString);
				}
				return extension;
			}
		}

		public override bool SupportSelectReferenceOnImport => true;

		public override bool ExternalReferencePathAsBaseClass => true;

		protected internal override void OnReload()
		{
			Reload();
		}

		/// <summary>
		/// All three conditions must hold. A read-only schema whose extension is not dbf, csv or
		/// txt gives false.
		/// </summary>
		public static bool CanOnlyRead(DatabaseInfo databaseInfo)
		{
			return databaseInfo.FileExtension != null && databaseInfo.IsReadOnly && _readOnlyFileExtensions.Contains(databaseInfo.FileExtension);
		}

		protected internal override ValueTask<object> GetExternalConnection(DataExchangeSettings settings, CancellationToken token)
		{
			// With no request stored yet, one is built from the rule's raw connection string;
			// FillConnectionString is not called on this path.
			if (settings.ExternalData == null)
			{
				FillExternalData(settings);
			}
			// If ExternalData holds any other type, the call fails here.
			if (!(settings.ExternalData is DatabaseRequest req))
			{
				throw new InvalidOperationException("request not set in settings.ExternalData");
			}

			var cp = Connection.ConnectionParameters;
			// GetFields is passed so that the adapter can look up the field types declared by the
			// rule for each table. The adapter is created synchronously and wrapped in a
			// ValueTask.
			var r = DatabaseAdapter.Create(
				cp.Communication,
				cp.DataSerializer,
				req.ConnectionParameters.ConnectionString,
				settings.AdvancedLogging,
				Log.IsOnClientSide,
				GetFields);

			return new ValueTask<object>(r);
		}

		private void FillExternalData(DataExchangeSettings settings)
		{
			var cp = DatabaseConnectionParameters.Create(Structure.ConnectionString);
			if (settings.ExternalFilePath != null)
			{
				// When the settings name a file, it is added as a data source of the connection.
				cp.AddDataSource(settings.ExternalFilePath, null);
			}
			DatabaseRequest req = new DatabaseRequest(cp);
			settings.ExternalData = req;
		}

		protected override bool IsNotSetParameter(
			DataExchangeSettings settings,
			IElementSyncRule parameterSyncRule,
			out Dictionary<string, string> names)
		{
			// Only a complex hierarchy with an external path is checked. It counts as not set when
			// CheckName rejects the path, and names then carries that path for reporting. Every
			// other hierarchy rule counts as set.
			if (parameterSyncRule is IHierarchySyncRule hierarchyRule)
			{
				if (hierarchyRule.IsComplexHierarchy
					&& !string.IsNullOrEmpty(parameterSyncRule.ExternalPath))
				{
					names = new Dictionary<string, string>
					{
						["ExternalPath"] = parameterSyncRule.ExternalPath
					};
					return !CheckName(parameterSyncRule.ExternalPath);
				}
				names = null;
				return false;
			}
			return base.IsNotSetParameter(settings, parameterSyncRule, out names);
		}

		public DatabaseInfo GetLoadedDatabaseSchema()
		{
			return _databaseSchema;
		}

		public DatabaseInfo GetDatabaseSchema(SyncDataCallback callback)
		{
			lock (_databaseSchemaSync)
			{
				// A failure stored earlier on this callback makes the call return null. A single
				// callback therefore reports the connection error only once.
				if (callback.Tag is Exception)
				{
					return null;
				}
				try
				{
					// A null result from GetDatabaseSchemaCore is not cached, so the next call
					// runs the core again.
					return _databaseSchema ?? (_databaseSchema = GetDatabaseSchemaCore(callback));
				}
				catch (Exception exception)
				{
					// The exception is stored on the Tag before it is wrapped. Later calls with
					// the same callback then return null.
					callback.Tag = exception;
					throw new SyncDataException(Texts.DatabaseConnectionError, exception);
				}
			}
		}

		public void Reload()
		{
			// After this, the next access reads the connection string again, which may prompt
			// again, and reconnects to load the schema.
			_connectionParameters = null;
			_databaseSchema = null;
		}

		public override DatabaseConnectionParameters FillConnectionParameters(SyncDataCallback callback = null)
		{
			// Cached parameters are returned whatever callback is passed.
			if (_connectionParameters != null)
			{
				return _connectionParameters;
			}

			string connectionString;
			try
			{
				connectionString = FillConnectionString(callback, Structure.ConnectionString);
			}
			catch
			{
				// Any exception while resolving the connection string, for example from the
				// dialog, gives null.
				return null;
			}

			// A null from FillConnectionString (a cancelled dialog, no callback, or server side)
			// gives null and nothing is cached.
			if (connectionString == null)
			{
				return null;
			}
			return _connectionParameters = DatabaseConnectionParameters.Create(connectionString);
		}

		public bool ExistsSchema()
		{
			// Returns false when no schema has been loaded.
			return _databaseSchema?.IsReadOnly == true;
		}

		public bool TryGetFieldType(string tableName, string fieldName, out ExternalPathValueType type, out bool nullable)
		{
			// Only the loaded schema is searched. If no schema is loaded, or the table or field is
			// missing, the method returns false with a default type and nullable set to false.
			FieldInfo fieldInfo = _databaseSchema?.FindTable(tableName)?.FindField(fieldName);
			if (fieldInfo != null)
			{
				type = fieldInfo.Type.Convert();
				nullable = fieldInfo.Nullable;
				return true;
			}
			type = default(ExternalPathValueType);
			nullable = false;
			return false;
		}

		public string EscapeName(string name)
		{
			if (name == null)
			{
				return null;
			}

			// No callback is passed here, so a connection string that has placeholders resolves to
			// null and the name comes back unchanged.
			DatabaseConnectionParameters connectionParameters = FillConnectionParameters();
			if (connectionParameters == null)
			{
				return name;
			}

			// A missing provider becomes an empty string and so never matches. Only Oracle names
			// are upper-cased.
			string provider = connectionParameters.GetProvider() ?? string.Empty;
			if (provider.Equals("Oracle", StringComparison.OrdinalIgnoreCase))
			{
				return name.ToUpper();
			}
			return name;
		}

		private Dictionary<string, (DataTypes type, bool nullable)> GetFields(string tableName)
		{
			// Collects the declared field types from every reference rule whose external path
			// matches the table, ignoring case. If several parameters use the same field name, the
			// first one wins: when rules A and B both map "Orders" with field "Id", A's type for
			// "Id" is kept.
			Dictionary<string, (DataTypes type, bool nullable)> dictionary = new Dictionary<string, (DataTypes type, bool nullable)>(StringComparer.OrdinalIgnoreCase);

			foreach (var reference in Structure.ReferenceSyncRules)
			{
				if (tableName.Equals(reference.ExternalReferencePath, StringComparison.OrdinalIgnoreCase))
				{
					foreach (var param in reference.ParameterSyncRules)
					{
						string name = param.ExternalPath;
						if (!dictionary.ContainsKey(name))
						{
							dictionary.Add(name, (param.ExternalPathValueType.Convert(), param.NullableExternalPathType));
						}
					}
				}
			}

			return dictionary;
		}

		private DatabaseInfo GetDatabaseSchemaCore(SyncDataCallback callback)
		{
			if (callback == null)
			{
				return null;
			}

			// A schema loaded earlier for this callback is reused without connecting again.
			if (callback.Tag is DatabaseInfo databaseInfo)
			{
				return databaseInfo;
			}
			// An earlier attempt that left no schema, such as a cancelled dialog, returns null so
			// the user is not asked a second time.
			if (callback.IsComplete)
			{
				return null;
			}
			try
			{
				string connectionString = FillConnectionString(callback, Structure.ConnectionString);
				if (string.IsNullOrWhiteSpace(connectionString))
				{
					return null;
				}
				var cp = Connection.ConnectionParameters;
				// This adapter only reads the schema and is disposed right after.
				using (var connection = DatabaseAdapter.Create(cp.Communication, cp.DataSerializer, connectionString, false, true, GetFields))
				{
					// Waits synchronously for the asynchronous schema read while GetDatabaseSchema
					// holds its lock.
					databaseInfo = TaskNoLockCall.Execute(connection.GetSchemaAsync(CancellationToken.None));
					callback.Tag = databaseInfo;
					return databaseInfo;
				}
			}
			finally
			{
				// The callback is marked complete even after a failure or an empty connection
				// string.
				callback.IsComplete = true;
			}
		}

		private string FillConnectionString(SyncDataCallback callback, string connectionString)
		{
			// Matches each brace group that contains no braces inside it. For
			// "Source={a};User={b}" it yields "{a}" and "{b}".
			var parameters = (_connectionStringRegex ?? (_connectionStringRegex = new Regex(@"\{[^\{\}]*\}", RegexOptions.Compiled)))
				.Matches(connectionString).OfType<Match>().Select(m => m.Value).ToList();
			if (parameters.Count == 0)
			{
				return connectionString;
			}

			// Placeholders cannot be asked for without a callback or when running on the server,
			// so the method returns null.
			if (callback == null || ExecutionPlaceExtensions.IsOnServerSide(DynamicMacro.ExecutionPlace))
			{
				return null;
			}

			Dictionary<string, Tuple<string, string>> dictionary = new Dictionary<string, Tuple<string, string>>(parameters.Count);
			foreach (string parameter in parameters)
			{
				// Only placeholders for which TrimPrefix finds a non-empty prefix become dialog
				// fields, keyed by that prefix. If two placeholders share a prefix, the later one
				// wins. The text left after the prefix is the field's default value.
				var param = parameter.TrimStart('{').TrimEnd('}').Trim();
				XsdExtensions.TrimPrefix(ref param, out string prefix);
				if (prefix.Length > 0)
				{
					dictionary[prefix] = Tuple.Create(parameter, param);
				}
			}

			// When no placeholder has a prefix, the string comes back unchanged with its braces.
			if (dictionary.Count == 0)
			{
				return connectionString;
			}

			IInputDialog inputDialog = callback.Context.CreateInputDialog();
			inputDialog.Caption = Structure.Name + " - " + global::SelroLia.DOCs.Resources.Strings.Texts.ConnectionDataParametersCaption;
			inputDialog.Width = 500;
			foreach (var field in dictionary)
			{
				inputDialog.AddStringField(field.Key, field.Value.Item2 ?? string.Empty);
			}

			// A cancelled dialog gives null.
			if (!inputDialog.Show(callback.Context))
			{
				return null;
			}

			// Every occurrence of each placeholder is replaced by the value entered, or by an
			// empty string when nothing was entered.
			foreach (var valueKeyPair in dictionary)
			{
				string value = (string)inputDialog.GetValue(valueKeyPair.Key) ?? string.Empty;
				connectionString = connectionString.Replace(valueKeyPair.Value.Item1, value);
			}

			return connectionString;
		}

		/// <summary>
		/// Each run ends with both caches cleared.
		/// </summary>
		protected override void OnFinishRun()
		{
			Reload();
		}

		public override IEnumerable<string> GetExternalComplexHierarchyClassValues(string externalReferenceValue, IEnumerable<string> externalClassValues, string externalHierarchyLinkClass, string externalHierarchyLinkGroupClass)
		{
			// A given link class is the only value returned. Otherwise the reference value is
			// returned, or nothing at all. The class values are not used.
			if (!string.IsNullOrEmpty(externalHierarchyLinkClass))
			{
				yield return externalHierarchyLinkClass;
				yield break;
			}
			if (!string.IsNullOrEmpty(externalReferenceValue))
			{
				yield return externalReferenceValue;
			}
		}

		public override IEnumerable<ExternalDataObject> GetExternalReferences(SyncDataCallback callback)
		{
			return DatabaseStructureManager.GetExternalReferences(GetDatabaseSchema(callback));
		}

		/// <summary>
		/// Object lists, relations, complex hierarchy classes and link classes all return the same
		/// table list as GetExternalReferences.
		/// </summary>
		public override IEnumerable<ExternalDataObject> GetExternalObjectLists(SyncDataCallback callback, ExternalDataObject externalClass)
		{
			return GetExternalReferences(callback);
		}

		public override IEnumerable<ExternalDataObject> GetExternalParameters(SyncDataCallback callback, string externalReferenceValue, IEnumerable<string> externalClassValues)
		{
			return DatabaseStructureManager.GetExternalParameters(GetDatabaseSchema(callback), externalReferenceValue, externalClassValues);
		}

		public override IEnumerable<ExternalDataObject> GetExternalRelations(SyncDataCallback callback, string externalReferenceValue, IEnumerable<string> externalClassValues)
		{
			return GetExternalReferences(callback);
		}

		public override IEnumerable<ExternalDataObject> GetExternalRelationKeys(SyncDataCallback callback, string externalReferenceValue, string externalRelationValue)
		{
			return DatabaseStructureManager.GetExternalRelationKeys(GetDatabaseSchema(callback), externalReferenceValue, externalRelationValue);
		}

		public override IEnumerable<ExternalDataObject> GetExternalComplexHierarchyGroups(SyncDataCallback callback, string externalReferenceValue, IEnumerable<string> externalClassValues, string externalHierarchyLinkClass)
		{
			return DatabaseStructureManager.GetExternalComplexHierarchyGroups(GetDatabaseSchema(callback), externalReferenceValue, externalClassValues, externalHierarchyLinkClass);
		}

		public override ExternalDataObject GetExternalComplexHierarchyGroup(SyncDataCallback callback, string externalReferenceValue, IEnumerable<string> externalClassValues, string externalHierarchyGroupValue)
		{
			// Only the reference value is passed on; the class values and group value do not
			// affect the result.
			return DatabaseStructureManager.GetExternalComplexHierarchyGroup(GetDatabaseSchema(callback), externalReferenceValue);
		}

		public override IEnumerable<ExternalDataObject> GetExternalComplexHierarchyClasses(SyncDataCallback callback, ExternalDataObject externalHierarchyGroup)
		{
			return GetExternalReferences(callback);
		}

		public override IEnumerable<ExternalDataObject> GetExternalLinkClasses(SyncDataCallback callback, string externalReferenceValue, IEnumerable<string> externalClassValues, string externalParameter)
		{
			return GetExternalReferences(callback);
		}

		public override bool CanSetUnknownExternalStructure(SyncDataCallback callback, bool isReadOnly = false)
		{
			// With isReadOnly set, only the cached schema is used, so nothing is loaded and no
			// prompt appears. The result is false only for an existing dbf, csv or txt file. A csv
			// schema whose file has been deleted gives true.
			DatabaseInfo schema = isReadOnly ? GetLoadedDatabaseSchema() : GetDatabaseSchema(callback);
			return schema?.FileExtension == null
				|| !_readOnlyFileExtensions.Contains(schema.FileExtension)
				|| !File.Exists(schema.FilePath);
		}

		public override string GetExternalObjectName(ReferenceObject syncRuleObject, string externalObjectValue)
		{
			// Without a loaded schema, generic trimming is applied. With a schema, trimming
			// depends on the source kind. In a dbf source, "ROW_NUMBER" is shown as a localized
			// label. Other source kinds return the name untrimmed.
			string name = externalObjectValue.GetName();
			if (_databaseSchema == null)
			{
				DatabaseManager.TrimObjectName(ref name);
			}
			else
			{
				if (_databaseSchema.IsExcelDatabase())
				{
					return name.TrimExcelName();
				}
				if (_databaseSchema.IsTextDatabase())
				{
					return name.TrimCsvName();
				}
				if (_databaseSchema.IsDbfDatabase())
				{
					if (string.Equals(name, "ROW_NUMBER", StringComparison.OrdinalIgnoreCase))
					{
						return Texts.RowNumberField;
					}
				}
			}
			return name;
		}
	}
}
