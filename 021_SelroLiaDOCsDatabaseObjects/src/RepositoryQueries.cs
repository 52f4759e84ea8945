/*
 * Loads SQL text embedded as .sql resources in this assembly, choosing an engine-specific
 * subfolder. It then runs the text through the SQL validator with the format arguments and,
 * optionally, through the database preprocessor.
 */
using System;
using System.IO;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static class RepositoryQueries
	{
		public const string ResourcesRoot = "Resources";
		public const string Common = "Common";

		private const string _namespace = "SelroLia.DOCs.DatabaseObjects.";

		/// <summary>
		/// Firebird scripts sit directly under Resources, while Oracle and PostgreSql scripts sit
		/// in a subfolder of the same name. Any other engine throws PlatformNotSupportedException.
		/// </summary>
		public static string GetDatabaseResourcesFolderName(DatabaseServerType platform)
		{
			switch (platform)
			{
				case DatabaseServerType.Firebird:
					return string.Empty;
				case DatabaseServerType.Oracle:
					return "Oracle.";
				case DatabaseServerType.PostgreSql:
					return "PostgreSql.";
				default:
					throw new PlatformNotSupportedException(platform.EnumToString());
			}
		}

		public static string GetQuery(DatabaseGateway database, string resourcePath, SqlValidatorMode validatorMode, bool preprocess, params object[] formatArgs)
		{
			Gateways.ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			Gateways.ArgumentsValidator.ThrowIfStringIsNullOrEmpty(resourcePath, nameof(resourcePath));

			DatabaseServerType databasePlatform = database.DatabaseServer;
			string resourcesFolder = GetDatabaseResourcesFolderName(databasePlatform);

			string fullResourcePath;
			// Paths starting with Common are shared by all engines and skip the engine folder. On
			// Oracle, "A.B" becomes Resources.Oracle.A.B and "Common.C" becomes
			// Resources.Common.C; on Firebird, "A.B" becomes Resources.A.B.
			bool resourcesFromCommonFolder = resourcePath.StartsWith(Common);
			if (!string.IsNullOrEmpty(resourcesFolder) && !resourcesFromCommonFolder)
				fullResourcePath = ResourcesRoot + "." + resourcesFolder + resourcePath;
			else
				fullResourcePath = ResourcesRoot + "." + resourcePath;

			// A name with no matching resource yields a null stream, and the StreamReader
			// constructor then throws ArgumentNullException.
			using (Stream stream = GetResourceStream(fullResourcePath))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					string rawSql = reader.ReadToEnd();
					string validatedSql = SqlValidatorsManager.Instance.GetValidatedSql(databasePlatform, rawSql, validatorMode, formatArgs);
					// The preprocessor receives no custom variables here.
					return preprocess
						? database.Preprocessor.PreprocessSql(validatedSql, null)
						: validatedSql;
				}
			}
		}

		/// <summary>
		/// Same as the main overload, but preprocessing is always on.
		/// </summary>
		public static string GetQuery(DatabaseGateway database, string resourcePath, SqlValidatorMode validatorMode = SqlValidatorMode.None, params object[] formatArgs)
		{
			return GetQuery(database, resourcePath, validatorMode, true, formatArgs);
		}

		private static Stream GetResourceStream(string name)
		{
			// The name is joined with dots, matching manifest resource naming. For example,
			// Resources.Oracle.X becomes SelroLia.DOCs.DatabaseObjects.Resources.Oracle.X.sql.
			return Assembly.GetAssembly(typeof(RepositoryQueries)).GetManifestResourceStream(_namespace + name + ".sql");
		}
	}
}
