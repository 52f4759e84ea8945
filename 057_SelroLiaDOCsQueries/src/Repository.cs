/*
 * Reads SQL scripts and other text files embedded as manifest resources, choosing the resource
 * assembly by database platform and falling back to the SqlServer resources when a platform lacks
 * a file. GetQuery and GetFile both go through LoadResourceStream, which loads the platform
 * assembly under a lock, keeps a case-insensitive name map per platform and builds the full
 * resource name. GetQuery then passes the text to SqlValidatorsManager. GetResourceNames lists
 * resources under a folder, and the list extension methods filter those names by the integer that
 * ExtractNumber reads after the folder prefix.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Queries {
	public static class Repository {
		/// <summary>
		/// Platform assemblies indexed by the enum value cast to int, with one slot per
		/// DatabaseServerType value; slots start null until GetPlatformAssembly fills them.
		/// </summary>
		private static readonly Assembly[] _platformAssemblies = new Assembly[AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.AllValues.Length];
		/// <summary>
		/// For each platform, maps every resource name in lowercase to its real name so that
		/// lookups in LoadResourceStream ignore case.
		/// </summary>
		private static readonly ConcurrentDictionary<DatabaseServerType, Dictionary<string, string>> _platformAssemblyResources = new ConcurrentDictionary<DatabaseServerType, Dictionary<string, string>>();
		/// <summary>
		/// Guards _platformAssemblies only; the resource-name map relies on ConcurrentDictionary
		/// instead.
		/// </summary>
		private static readonly object _syncRoot = new object();

		/// <summary>
		/// SqlServer scripts live in the assembly that contains Repository and are the fallback for
		/// every other platform.
		/// </summary>
		private static DatabaseServerType DefaultPlatform {
			get { return DatabaseServerType.SqlServer; }
		}

		public static string GetQuery(DatabaseServerType platform, string name, SqlValidatorMode validatorMode = SqlValidatorMode.None, params object[] formatArgs) {
			// A script found neither for the platform nor for SqlServer gives a null stream, which
			// the StreamReader constructor rejects with ArgumentNullException; GetFile returns
			// null in that case instead.
			using (Stream resourceStream = LoadResourceStream(platform, name, "sql"))
			using (StreamReader reader = new StreamReader(resourceStream)) {
				string originalSql = reader.ReadToEnd();
				return SqlValidatorsManager.Instance.GetValidatedSql(platform, originalSql, validatorMode, formatArgs);
			}
		}

		/// <summary>
		/// The script with its format arguments and no extra validation (callers name them args).
		/// </summary>
		public static string GetQuery(DatabaseServerType platform, string name, params object[] args) => GetQuery(platform, name, SqlValidatorMode.None, args);

		/// <summary>
		/// Orders names by the number ExtractNumber reads after folder, so "Upgrade.10" sorts after
		/// "Upgrade.9", where plain string order would put it before; names whose number falls back
		/// to -1 sort first.
		/// </summary>
		public class ResourceNamesComparer : IComparer<string> {
			private readonly string folder;

			public ResourceNamesComparer(string folder) {
				this.folder = folder;
			}

			public int Compare(string x, string y) {
				int xnum = ExtractNumber(x, folder);
				int ynum = ExtractNumber(y, folder);

				return xnum.CompareTo(ynum);
			}
		}

		/// <summary>
		/// Получить список наименований файлов в указанной папке
		/// </summary>
		/// <param name="assembly"></param>
		/// <param name="folder">Наименование папки</param>
		/// <param name="extension">Расширение файлов, если не пустое</param>
		/// <returns></returns>
		public static List<string> GetResourceNames( Assembly assembly, string folder, string extension = "" ) {
			// A null assembly means the assembly holding Repository, which is also the SqlServer
			// resource assembly.
			var asm = assembly ?? Assembly.GetExecutingAssembly();
			var assmName = asm.GetName().Name;
			string folderName = assmName + "." + folder;

			// Strips the extension and the "assembly name." prefix. In assembly
			// "SelroLia.DOCs.Queries", folder "Upgrade" and extension ".sql" turn
			// "SelroLia.DOCs.Queries.Upgrade.001.sql" into "Upgrade.001". The extension must
			// include its dot for the dot to be removed.
			return asm.GetManifestResourceNames().
				Where(r => r.StartsWith(folderName) && r.EndsWith(extension)).
				Select(r => r.Substring(0, r.Length - extension.Length)).
				Select(r => r.Substring(assmName.Length + 1, r.Length - assmName.Length - 1)).
				ToList();
		}

		/// <summary>
		/// Lists only the platform's own assembly; unlike LoadResourceStream, it adds no SqlServer
		/// names for files the platform lacks.
		/// </summary>
		public static List<string> GetResourceNames( DatabaseServerType platform, string folder, string extension = "" ) {
			return GetResourceNames( GetPlatformAssembly( platform ), folder, extension );
		}

		/// <summary>
		/// Each filter copies the list and removes entries from the copy, so the input is left
		/// unchanged and filters can be chained. WithNumbers drops names whose number falls back to
		/// -1.
		/// </summary>
		public static List<string> WithNumbers( this List<string> items, string folder ) {
			var results = new List<string>( items );
			results.RemoveAll( r => ExtractNumber( r, folder ) < 0 );

			return results;
		}

		/// <summary>
		/// Keeps names numbered below value. A name without a number yields -1, so Less and
		/// LessOrEqual keep it for any value of 0 or more; apply WithNumbers first to exclude such
		/// names.
		/// </summary>
		public static List<string> Less( this List<string> items, string folder, int value ) {
			var results = new List<string>( items );
			results.RemoveAll( r => NumIsGreaterEqual( folder, r, value ) );

			return results;
		}

		/// <summary>
		/// Keeps names numbered strictly above value: with value 5, names numbered 6 and 12 stay
		/// and 5 is removed.
		/// </summary>
		public static List<string> Greater( this List<string> items, string folder, int value ) {
			var results = new List<string>( items );
			results.RemoveAll( r => NumIsLessEqual( folder, r, value ) );

			return results;
		}

		public static List<string> LessOrEqual( this List<string> items, string folder, int value ) {
			var results = new List<string>( items );
			results.RemoveAll( r => NumIsGreater( folder, r, value ) );

			return results;
		}

		public static List<string> GreaterOrEqual( this List<string> items, string folder, int value ) {
			var results = new List<string>( items );
			results.RemoveAll( r => NumIsLess( folder, r, value ) );

			return results;
		}

		/// <summary>
		/// Both bounds are inclusive by default; with minValue 3, maxValue 5 and includeMax false,
		/// numbers 3 and 4 are kept and 5 is removed.
		/// </summary>
		public static List<string> InRange( this List<string> items, string folder, int minValue, int maxValue, bool includeMin = true, bool includeMax = true ) {
			var results = new List<string>( items );
			results.RemoveAll( r => !NumInRange( folder, r, minValue, maxValue, includeMin, includeMax ) );

			return results;
		}

		public static List<string> InList( this List<string> items, string folder, List<int> values ) {
			var results = new List<string>( items );
			results.RemoveAll( r => !NumInList( folder, r, values ) );

			return results;
		}

		/// <summary>
		/// Appending the dot lets callers pass "Upgrade" or "Upgrade." alike. The trimmed text that
		/// StringsHelper.ExtractFrom yields for that prefix and a space delimiter is converted with
		/// -1 as the fallback value, and the filters treat negative results as names without a
		/// number.
		/// </summary>
		public static int ExtractNumber( string resourceName, string folder ) {
			if ( !folder.EndsWith( "." ) ) {
				folder += ".";
			}

			string numString = StringsHelper.ExtractFrom( resourceName, folder, " " ).Trim();
			return ValuesHelper.GetInt32Value( numString, -1 );
		}

		public static bool NumIsEqual( string folder, string value, int intValue ) {
			return ExtractNumber( value, folder ) == intValue;
		}

		public static bool NumIsLessEqual( string folder, string value, int intValue ) {
			return ExtractNumber( value, folder ) <= intValue;
		}

		public static bool NumIsLess( string folder, string value, int intValue ) {
			return ExtractNumber( value, folder ) < intValue;
		}

		public static bool NumIsGreater( string folder, string value, int intValue ) {
			return ExtractNumber( value, folder ) > intValue;
		}

		public static bool NumIsGreaterEqual( string folder, string value, int intValue ) {
			return ExtractNumber( value, folder ) >= intValue;
		}

		public static bool NumInRange( string folder, string value, int minValue, int maxValue, bool includeMin = true, bool includeMax = true ) {
			int intValue = ExtractNumber( value, folder );

			bool condition1 = includeMin ? intValue >= minValue : intValue > minValue;
			if ( !condition1 ) {
				return false;
			}

			bool condition2 = includeMax ? intValue <= maxValue : intValue < maxValue;
			if ( !condition2 ) {
				return false;
			}

			return true;
		}

		public static bool NumInList( string folder, string value, List<int> values ) {
			int intValue = ExtractNumber( value, folder );

			bool condition = values.Contains( intValue );
			return condition;
		}

		/// <summary>
		/// Reads from Repository's own assembly whatever the platform, and returns null when the
		/// resource is missing.
		/// </summary>
		public static string GetTableInitializationData( string tableName ) {
			var resourceName = GetInitializationDataResourceName( tableName );
			using ( Stream stream = typeof( Repository ).Assembly.GetManifestResourceStream( resourceName ) ) {
				if ( stream == null ) {
					return null;
				}

				using ( StreamReader reader = new StreamReader( stream ) ) {
					string data = reader.ReadToEnd();
					return data;
				}
			}
		}

		private static string GetInitializationDataResourceName( string tableName ) {
			// Russian and the invariant culture, whose two-letter name is "iv", use the file
			// without a language suffix; any other language code is inserted before the last
			// segment, so "Data.Users" under English becomes
			// SelroLia.DOCs.Queries.Data.en.Users.txt.
			string twoLetterISOLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			if ( twoLetterISOLanguageName is "ru" or "iv" ) {
				return $"SelroLia.DOCs.Queries.{tableName}.txt";
			}

			// A tableName without a dot makes LastIndexOf return -1, and Insert then throws
			// ArgumentOutOfRangeException.
			return $"SelroLia.DOCs.Queries.{tableName.Insert( tableName.LastIndexOf( '.' ), "." + twoLetterISOLanguageName )}.txt";
		}

		public static string GetFile( DatabaseServerType platform, string name, params object[] formatArgs ) {
			// Unlike GetQuery, no extension is appended to the name, a missing file gives null,
			// and no validation runs.
			using ( Stream resourceStream = LoadResourceStream( platform, name, string.Empty ) ) {
				string originalSql = resourceStream == null ? null : new StreamReader( resourceStream ).ReadToEnd();
				// string.Format runs only for non-empty text with at least one argument, so braces
				// in files read without arguments stay literal.
				bool hasArgs = !string.IsNullOrEmpty( originalSql ) && formatArgs is { Length: > 0 };
				return hasArgs ? string.Format( originalSql, formatArgs ) : originalSql;
			}
		}

		private static Stream LoadResourceStream( DatabaseServerType platform, string name, string extension ) {
			// ToDictionary throws if two resource names differ only in case, since they collapse
			// to the same lowercase key.
			Dictionary<string,string> FillPlatformResourceNames( Assembly platformAsm ) {
				return new Dictionary<string, string>( platformAsm.GetManifestResourceNames().ToDictionary( r => r.ToLowerInvariant(), r => r ) );
			}

			var platformAssembly = GetPlatformAssembly( platform );
			var platformAssemblyResourceNames = _platformAssemblyResources.GetOrAdd( platform, _ => FillPlatformResourceNames( platformAssembly ) );

			// Lowercasing both the map keys and the built name makes the match ignore case, e.g. a
			// request for "upgrade.001" with "sql" finds a resource stored as "Upgrade.001.SQL".
			var iResourceName = BuildResourceString( platform, name, extension ).ToLowerInvariant();
			Stream resourceStream = platformAssemblyResourceNames.TryGetValue( iResourceName, out string resourceName ) 
				? platformAssembly.GetManifestResourceStream( resourceName ) 
				: null;

			// Recursion goes at most one level deep: the nested call uses the default platform,
			// and a miss there returns null.
			if ( resourceStream == null && platform != DefaultPlatform ) {
				resourceStream = LoadResourceStream( DefaultPlatform, name, extension );
			}

			return resourceStream;
		}

		private static string BuildResourceString( DatabaseServerType platform, string name, string extension ) {
			// An empty extension adds no dot, so GetFile names are matched exactly as given; with
			// "sql" the name gains ".sql".
			string resourceName = name + (string.IsNullOrEmpty( extension ) ? string.Empty : ".") + extension;

			string platformPrefix;
			// Oracle and PostgreSql resources are prefixed with their assembly's simple name, e.g.
			// SelroLia.DOCs.Queries.PostgreSql.Upgrade.001.sql; every other platform uses the
			// prefix of Repository's own assembly.
			switch ( platform ) {
				case DatabaseServerType.Oracle:
					platformPrefix = $"{GetPlatformAssembly( platform ).GetName().Name}.";
					break;
				case DatabaseServerType.PostgreSql:
					platformPrefix = $"{GetPlatformAssembly( platform ).GetName().Name}.";
					break;
				default:
					platformPrefix = "SelroLia.DOCs.Queries.";
					break;
			}

			return platformPrefix + resourceName;
		}

		private static Assembly GetPlatformAssembly( DatabaseServerType platform ) {
			// Serializes the check and the load, so concurrent first calls for Oracle or
			// PostgreSql load and store the assembly once.
			lock ( _syncRoot ) {
				Assembly platformAssembly = _platformAssemblies[(int) platform];

				if ( platformAssembly == null ) {
					switch ( platform ) {
						case DatabaseServerType.Oracle:
							_platformAssemblies[(int) platform] = platformAssembly = Assembly.Load( "SelroLia.DOCs.Queries.Oracle" );
							if ( platformAssembly == null ) {
								throw new FileNotFoundException( "File not found", "Queries.Oracle.dll" );
							}

							break;

						case DatabaseServerType.PostgreSql:
							_platformAssemblies[(int) platform] = platformAssembly = Assembly.Load( "SelroLia.DOCs.Queries.PostgreSql" );
							if ( platformAssembly == null ) {
								throw new FileNotFoundException( "File not found", "Queries.PostgreSql.dll" );
							}

							break;

						default:
							// Any other platform resolves to Repository's own assembly, and that
							// assembly is stored in the default platform's slot.
							_platformAssemblies[(int) DefaultPlatform] = platformAssembly = typeof( Repository ).Assembly;
							break;
					}
				}

				return platformAssembly;
			}
		}
	}
}
