using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.CustomAttributes;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Flag values combine; Disables is zero, so it means no checks at all and cannot be tested
	/// with a bitwise AND.
	/// </summary>
	[Flags]
	public enum AccessRightsOptions
	{
		Disables = 0x0000,
		IsAdmin = 0x0001,
		CheckInheritedAuthors = 0x0002,
		CheckInheritedLinks = 0x0004,
		CheckAuthors = 0x0008,
		CheckStages = 0x0010,
		CheckReferences = 0x0020,
		CheckObjects = 0x0040,
		CheckParentObjects = 0x0080,
		CheckAnother = 0x0100,
		/// <summary>
		/// Simple = 0x0040|0x0008|0x0020 = 0x0068.
		/// </summary>
		Simple = CheckObjects |
				 CheckAuthors |
				 CheckReferences,
		/// <summary>
		/// Default = 0x0040|0x0008|0x0010|0x0020|0x0004|0x0100 = 0x017C; it lacks IsAdmin and
		/// CheckInheritedAuthors.
		/// </summary>
		Default = CheckObjects |
				  CheckAuthors |
				  CheckStages |
				  CheckReferences |
				  CheckInheritedLinks |
				  CheckAnother,
		Full = IsAdmin |
			   CheckInheritedLinks |
			   CheckObjects |
			   CheckAuthors |
			   CheckStages |
			   CheckReferences |
			   CheckParentObjects |
			   CheckAnother
	}

	#region DatabaseEngine

	/// <summary>
	/// Each engine owns a bit range: MSSQL has the low 32 bits, Oracle has bits 32 to 43 and
	/// PostgreSql has bits 44 to 55, so masks of different engines never overlap.
	/// </summary>
	[Flags]
	public enum DatabaseEngine : long
	{
		MSSQL = 0xFFFFFFFF,

		#region MSSQL

		/// <summary>
		/// All MSSQL bits except 2005 and 2008: 0xFFFFFFFF &amp; ~0x3 = 0xFFFFFFFC.
		/// </summary>
		MSSQL2008R2_Plus = MSSQL & ~(MSSQL2005 | MSSQL2008),

		MSSQL2005 = 1,

		MSSQL2008 = 1 << 1,

		MSSQL2008R2 = 1 << 2,

		MSSQL2012 = 1 << 4,

		MSSQL2014 = 1 << 5,

		MSSQL2016 = 1 << 6,

		MSSQLAzure = 1 << 8,
		#endregion MSSQL

		#region Oracle

		Oracle = 0xFFF00000000,

		/// <summary>
		/// Oracle mask without bits 32 to 35, i.e. 0xFF000000000.
		/// </summary>
		Oracle11g_Plus = Oracle & ~(Oracle8i | Oracle9i | Oracle10g | Oracle10gR2),

		Oracle8i = 1L << 32,

		Oracle9i = 1L << 33,

		Oracle10g = 1L << 34,

		Oracle10gR2 = 1L << 35,

		Oracle11g = 1L << 36,

		Oracle11gR2 = 1L << 37,

		Oracle12c = 1L << 38,
		#endregion

		#region PostgreSql

		PostgreSql = 0xFFF00000000000,

		PostgreSql9_5 = 1L << 44,
		#endregion
	}

	#endregion DatabaseEngine
}

namespace SelroLia.DOCs.Common.Extensions
{
	#region Enum extensions

	public static class DatabaseServerTypeExtension
	{
		#region Methods

		/// <summary>
		/// Each server type maps to the oldest version range it covers; any other value throws
		/// ArgumentException.
		/// </summary>
		public static DatabaseEngine GetDatabaseEngine( this DatabaseServerType platform )
		{
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return DatabaseEngine.MSSQL2008R2_Plus;
				case DatabaseServerType.PostgreSql:
					return DatabaseEngine.PostgreSql;
				case DatabaseServerType.Oracle:
					return DatabaseEngine.Oracle11g_Plus;
				default:
					throw new ArgumentException( string.Format( "Platform: {0}", platform ) );
			}
		}

		#endregion
	}
	#endregion
}

#if GLOBAL_DATABASESERVERTYPE // a copy of SelroLia.DOCs.Common.DatabaseServerType (DatabaseServerType.cs), which callers name
[DataContract]
public enum DatabaseServerType
{
	[EnumMember]
	SqlServer,
	[EnumMember]
	Oracle,
	[EnumMember]
	PostgreSql
}
#endif

public enum PostgreServerType
{
	Unknown,
	PostgresPro,
	PostgreSql
}
