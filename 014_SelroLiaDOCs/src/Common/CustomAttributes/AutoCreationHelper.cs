/*
 * Records per-database aliases for the string values of public static fields and properties tagged
 * with AliasByPlatform, and answers whether values, enum members and methods support a database
 * through AutoCreation and Platform attributes. AddType and AddAssembly fill three static
 * dictionaries, one per engine family. GetPlatformAlias reads them and falls back to the input
 * string, so a value registered later is not aliased before then. The attribute checks take only
 * the first attribute found. Where no attribute is present they answer true.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.CustomAttributes
{
	public static class AutoCreationHelper
	{
		#region Constants

		/// <summary>
		/// Each dictionary maps a member's string value to its alias for one engine family. Indexer
		/// assignment means a later registration of the same key replaces the earlier alias.
		/// </summary>
		private static readonly Dictionary<string, string> _sqlAliases = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> _postgreAliases = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> _oracleAliases = new Dictionary<string, string>();

		#endregion

		#region Private Methods

		/// <summary>
		/// One attribute can feed several dictionaries, because any set bit inside an engine
		/// family's mask counts. For example, Oracle11g (1L &lt;&lt; 36) ANDed with the Oracle mask
		/// 0xFFF00000000 is nonzero, so it lands only in _oracleAliases. MSSQL2008R2_Plus lands
		/// only in _sqlAliases.
		/// </summary>
		private static void AddAttribute( AliasByPlatform attr, string key )
		{
			if ((attr.DatabaseEngine & DatabaseEngine.Oracle) != 0)
				_oracleAliases[key] = attr.Alias;

			if ((attr.DatabaseEngine & DatabaseEngine.MSSQL) != 0)
				_sqlAliases[key] = attr.Alias;

			if ((attr.DatabaseEngine & DatabaseEngine.PostgreSql) != 0)
				_postgreAliases[key] = attr.Alias;
		}

		#endregion

		#region Public Methods

		public static void AddType( Type type )
		{
			// Open generic types are skipped because their static members cannot be read without
			// type arguments.
			if (type == null || type.ContainsGenericParameters)
				return;

			FieldInfo[] enumFields = type.GetFields( BindingFlags.Static | BindingFlags.Public );
			PropertyInfo[] properties = type.GetProperties( BindingFlags.Static | BindingFlags.Public );

			if (enumFields != null)
			{
				foreach (FieldInfo field in enumFields)
				{
					// The key is the member's current value turned into a string. Members whose
					// value gives null or an empty string register nothing.
					string key = ValuesHelper.GetStringValue( field.GetValue( null ), string.Empty );	
					if (!string.IsNullOrEmpty( key ))
					{
						AliasByPlatform[] attrs = (AliasByPlatform[]) field.GetCustomAttributes( typeof(AliasByPlatform), false );
						if (attrs != null)
							foreach (AliasByPlatform attr in attrs)
								AddAttribute( attr, key );
					}
				}
			}

			if (properties != null)
			{
				foreach (PropertyInfo property in properties)
				{
					string key = ValuesHelper.GetStringValue( property.GetValue( null, null ), string.Empty );	
					if (!string.IsNullOrEmpty( key ))
					{
						AliasByPlatform[] attrs = (AliasByPlatform[]) property.GetCustomAttributes( typeof (AliasByPlatform), false );
						if (attrs != null)
							foreach (AliasByPlatform attr in attrs)
								AddAttribute( attr, key );
					}
				}
			}
		}

		public static void AddAssembly( Assembly assm )
		{
			// Every type in the assembly is scanned, and any exception from GetTypes propagates to
			// the caller.
			Type[] types = assm.GetTypes();

			foreach (Type type in types)
				AddType( type );
		}

		/// <summary>
		/// A null value answers true. A non-enum value reads AutoCreation from its runtime class.
		/// An enum value reads it from the enum field whose name is the value's ToString. A missing
		/// attribute means true.
		/// </summary>
		public static bool CanAutoCreate( object val )
		{
			if (val == null)
				return true;

			var enumVal = val as Enum;
			if (enumVal == null)
			{
				var classAttributes = (AutoCreation[]) val.GetType().GetCustomAttributes( typeof (AutoCreation), false );
				if (classAttributes.Length == 0)
					return true;

				return classAttributes[0].AutoCreate;
			}

			AutoCreation[] memberAttributes = (AutoCreation[]) enumVal.GetType().GetField( enumVal.ToString() ).GetCustomAttributes( typeof (AutoCreation), false );
			if (memberAttributes.Length == 0)
				return true;

			return memberAttributes[0].AutoCreate;
		}

		/// <summary>
		/// Uses the same lookup as CanAutoCreate, but with Platform attributes checked against a
		/// DatabaseEngine mask.
		/// </summary>
		public static bool Supports( object val, DatabaseEngine engine )
		{
			if (val == null)
				return true;

			var enumVal = val as Enum;
			if (enumVal == null)
			{
				var classAttributes = (Platform[]) val.GetType().GetCustomAttributes( typeof (Platform), false );
				if (classAttributes.Length == 0)
					return true;

				return classAttributes[0].Supports( engine );
			}

			Platform[] memberAttributes = (Platform[]) enumVal.GetType().GetField( enumVal.ToString() ).GetCustomAttributes( typeof (Platform), false );
			if (memberAttributes.Length == 0)
				return true;

			return memberAttributes[0].Supports( engine );
		}

		/// <summary>
		/// Example: if "Foo" was registered with alias "Bar" for MSSQL, then
		/// "Foo".GetPlatformAlias(SqlServer) returns "Bar", while the same call for Oracle returns
		/// "Foo" unchanged. A null input returns null.
		/// </summary>
		public static string GetPlatformAlias( this string val, DatabaseServerType engine )
		{
			if (val == null)
				return null;

			string alias;

			if (engine == DatabaseServerType.SqlServer && _sqlAliases.TryGetValue( val, out alias ))
				return alias;

			if (engine == DatabaseServerType.PostgreSql && _postgreAliases.TryGetValue( val, out alias ))
				return alias;

			if (engine == DatabaseServerType.Oracle && _oracleAliases.TryGetValue( val, out alias ))
				return alias;

			return val;
		}

		/// <summary>
		/// The method is looked up by name among static methods of any visibility. If nothing is
		/// found, the null reaches Supports(MethodInfo), which throws ArgumentNullException for
		/// "method".
		/// </summary>
		public static bool Supports( Type type, string methodName, DatabaseServerType engine )
		{
			if (type == null)
				throw new ArgumentNullException( "type" );
			if (string.IsNullOrEmpty( methodName ))
				throw new ArgumentNullException( "methodName" );

			return Supports( type.GetMethod( methodName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public ), engine );
		}

		public static bool Supports( MethodInfo method, DatabaseServerType engine )
		{
			if (method == null)
				throw new ArgumentNullException( "method" );

			var platforms = (Platform[]) method.GetCustomAttributes( typeof (Platform), false );
			if (platforms.Length == 0)
				return true;

			// The server type becomes an engine mask through GetDatabaseEngine, which throws
			// ArgumentException for any server type it does not map.
			return platforms[0].Supports( engine.GetDatabaseEngine() );
		}

		/// <summary>
		/// The exception message has the form 'MethodName' &gt; 'Platform'.
		/// </summary>
		public static void CheckPlatformForMethod( Type classType, string methodName, DatabaseServerType platform )
		{
			if (!Supports( classType, methodName, platform ))
				throw new PlatformNotSupportedException( String.Format( "'{0}' > '{1}'", methodName, platform ) );
		}

		#endregion
	}
}
