/*
 * Builds the variable set for the SQL preprocessor and runs a script through it. Values taken from
 * the gateway are collected first. Variables reported by the database features then replace any
 * key with the same name, and caller-supplied variables, with their keys upper-cased, replace
 * both. The merged dictionary is handed to a Preprocessor that keeps remarks, and that
 * preprocessor is disposed once the result is returned.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Features;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Объект для обработки скриптов SQL с помощью синтаксиса препроцессора.
	/// </summary>
	public sealed class DatabasePreprocessor
	{
		#region .ctor

		/// <summary>
		/// Инициализирует объект обработки sql-скриптов.
		/// </summary>
		/// <param name="databaseGateway">
		/// Шлюз базы данных.
		/// </param>
		public DatabasePreprocessor(DatabaseGateway databaseGateway)
		{
			this.DatabaseGateway = databaseGateway;
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Read through the gateway on every access rather than stored, so each call sees the
		/// feature object the gateway holds at that moment.
		/// </summary>
		private DatabaseFeatures Features => this.DatabaseGateway.Features;

		private DatabaseGateway DatabaseGateway { get; }

		#endregion

		#region Обработка скриптов

		/// <summary>
		/// Выполнить предварительную обработку sql-скрипта.
		/// </summary>
		/// <param name="sql">
		/// Текст скрипта для обработки.
		/// </param>
		/// <param name="customVariables">
		/// Дополнительные переменные препроцессора.
		/// </param>
		/// <returns>
		/// Результат обработки sql-скрипта.
		/// </returns>
		public string PreprocessSql(string sql, Dictionary<string, object> customVariables = null)
		{
			// The using block disposes the preprocessor after Preprocess returns or throws.
			using (var preprocessor = new Preprocessor {PreserveRemarks = true})
			{
				// Runs before the feature variables are requested because it may first reload the
				// features' system variables when they are null.
				var commonReplacements = this.GetCommonPreprocessorVariables("");
				var featureReplacements = this.Features.GetPreprocessorVariables("");

				// The indexer assignments below overwrite keys that already exist, so a later
				// source wins on any duplicate key.
				var preprocessorVariables = new Dictionary<string, object>(commonReplacements);

				foreach (var keyValuePair in featureReplacements)
				{
					preprocessorVariables[keyValuePair.Key] = keyValuePair.Value;
				}

				if (customVariables != null)
				{
					foreach (var keyValuePair in customVariables)
					{
						// Keys are upper-cased, so a caller key "schema" becomes "SCHEMA" and
						// replaces the gateway's schema value. Two custom keys that differ only in
						// case end up as one entry, holding the value enumerated last.
						preprocessorVariables[keyValuePair.Key.ToUpper()] = keyValuePair.Value;
					}
				}

				return preprocessor.Preprocess(sql, preprocessorVariables);
			}
		}

		private Dictionary<string, object> GetCommonPreprocessorVariables(string databaseName = "")
		{
			// Loads the system variables only when none are present; PreprocessSql always passes
			// an empty database name.
			if (this.Features.SystemVariables == null)
			{
				this.Features.ReloadDatabaseVariables(databaseName);
			}

			string databaseServerVersionString = this.DatabaseGateway.ServerVersion.ToString();
			var commonVariables = new Dictionary<string, object>
			{
				{ "DATABASE_NAME", this.DatabaseGateway.DatabaseName ?? this.DatabaseGateway.UserName },
				{ "DATABASE_SERVER", this.DatabaseGateway.DatabaseServer.ToString().ToUpper() },
				{ "DATABASE_SERVER_VERSION", new Version(databaseServerVersionString) },
				{ "DATABASE_SERVER_VERSION_STRING", databaseServerVersionString },
				{ "USER_NAME", this.DatabaseGateway.UserName },
				{ "SCHEMA", this.DatabaseGateway.Schema },
				{ "IS_FSTEC_CERTIFIED", false },
				{ "IS_SUPPORTED_ALTERIFEXISTS", this.Features.IsSupported_AlterIfExists },
				{ "IS_SUPPORTED_DROPIFEXISTS", this.Features.IsSupported_DropIfExists },
				{ "IS_SUPPORTED_INCLUDEININDEXES", this.Features.IsSupported_IncludeInIndexes },
				{ "IS_SUPPORTED_SEQUENCES", this.Features.IsSupported_Sequences },
				{ "IS_SUPPORTED_TYPEDSEQUENCES", this.Features.IsSupported_TypedSequences }
			};

			return commonVariables;
		}

		#endregion
	}
}
