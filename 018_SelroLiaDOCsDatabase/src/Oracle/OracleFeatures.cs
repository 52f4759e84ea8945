/*
 * Supplies Oracle limits and capability flags to the shared DatabaseFeatures base and loads server
 * variables on demand. Several limits and flags depend on DatabaseGateway.ServerVersion, split at
 * the V12CR1 and V12CR2 boundaries. ReloadDatabaseVariables reads the version from the v$version
 * banner for Express Edition or from PRODUCT_COMPONENT_VERSION otherwise. It then reads the server
 * OS from dbms_utility.port_string and only afterwards publishes the result through
 * SystemVariables.
 */
using System;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database.ServerOsPlatform;


namespace SelroLia.DOCs.Database.Oracle
{
	public sealed class OracleFeatures : DatabaseFeatures
	{	   
		public OracleFeatures(DatabaseGateway databaseGateway) 
			: base(databaseGateway)
		{
		}

		public override int MaxInListItemsCount => 1000;

		public override int MaxInsertPlainValueSize => 4000;

		public override int MaxQueryParameters => 32767;

		public override int MaxQueryTextLength => MaxPlatformQueryTextLength;

		public override int MaxRecursion => 32767;

		/// <summary>
		/// The configured row count is bounded by server version. A setting of 50 becomes 100 on
		/// any version, while 600 stays 600 from V12CR1 on but drops to 250 before it.
		/// </summary>
		public override int MaxRowsPerInsert =>
			DatabaseGateway.ServerVersion >= DatabaseVersions.Oracle.V12CR1
			? DatabaseFeaturesOptions.MaxRowsPerInsert.Clamp(100, 1000)
			: DatabaseFeaturesOptions.MaxRowsPerInsert.Clamp(100, 250);

		public override int MaxColumnsInSelectCount => 1000;

		public override bool IsSupported_Sequences => true;

		public override bool IsSupported_SequencesReset => true;

		public override bool IsSupported_FieldDefaultValueFromSequence => DatabaseGateway.ServerVersion >= DatabaseVersions.Oracle.V12CR2;

		public override bool IsSupported_VirtualColumns => true;

		/// <summary>
		/// Both version flags use the same V12CR1 boundary, so exactly one of them is true for a
		/// given server version.
		/// </summary>
		public override bool IsOracleVersion11OrLower => DatabaseGateway.ServerVersion < DatabaseVersions.Oracle.V12CR1;

		public override bool IsOracleVersion12OrHigher => DatabaseGateway.ServerVersion >= DatabaseVersions.Oracle.V12CR1;

		public override void ReloadDatabaseVariables(string databaseName = "")
		{
			// Loads at most once per instance and only on an open connection; otherwise the call
			// returns and keeps the current state.
			if (SystemVariables != null || DatabaseGateway.Connection.State != ConnectionState.Open)
				return;

			OracleSystemVariables systemVariables = new OracleSystemVariables();

			bool isExpress = false;
			using (var reader = DatabaseGateway.ExecuteReader("SELECT BANNER FROM v$version"))
			{
				while (reader.Read())
				{
					var first = reader.GetString(0);

					if (first.IndexOf("express edition", StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						isExpress = true;
						var list = first
							.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
							.Where((part) => part.Contains('.'))
							.ToList();
						foreach (var part in list)
						{
							try
							{
								var s = part.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
								systemVariables.ServerVersion = string.Join(".", s.Take(4));
							}
							catch (Exception)
							{
								systemVariables.ServerVersion = "";
							}
							if (!string.IsNullOrEmpty(systemVariables.ServerVersion))
								break;
						}

						// Stops reading further banner rows once a version has been found.
						if (!string.IsNullOrEmpty(systemVariables.ServerVersion))
							break;
					}
				}
			}

			// Other editions take the first matching product row and trim it to four components in
			// the same way.
			if (!isExpress)
			{
				systemVariables.ServerVersion = (string)DatabaseGateway.ExecuteScalar("SELECT VERSION FROM PRODUCT_COMPONENT_VERSION WHERE UPPER(PRODUCT) LIKE '%ORACLE%' and rownum = 1");
				var s = systemVariables.ServerVersion.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
				systemVariables.ServerVersion = string.Join(".", s.Take(4));
			}

			ReadDatabaseServerOS(systemVariables);

			// Assigned last, after the OS lookup, so the early-return check above only sees an
			// object whose loading finished.
			SystemVariables = systemVariables;
		}

		/// <summary>
		/// Maps the port string to an OS by case-insensitive substring checks in a fixed order. The
		/// first match wins, and if nothing matches DatabaseServerRunningOS is left as it was.
		/// </summary>
		private void ReadDatabaseServerOS(SystemVariables systemVariables)
		{
			var dbms_utility_port_string = DatabaseGateway.ExecuteScalar("select dbms_utility.port_string from dual").GetStringValue();

			if (dbms_utility_port_string.Contains("WIN_NT", StringComparison.OrdinalIgnoreCase))
				systemVariables.DatabaseServerRunningOS = DatabaseServerRunningOS.Windows;
			else if (dbms_utility_port_string.Contains("LINUX", StringComparison.OrdinalIgnoreCase))
				systemVariables.DatabaseServerRunningOS = DatabaseServerRunningOS.Linux;
			else if (dbms_utility_port_string.Contains("MACOSX", StringComparison.OrdinalIgnoreCase) ||
						dbms_utility_port_string.Contains("DARWIN", StringComparison.OrdinalIgnoreCase))
				systemVariables.DatabaseServerRunningOS = DatabaseServerRunningOS.MacOs;
			else if (dbms_utility_port_string.Contains("SVR", StringComparison.OrdinalIgnoreCase))
				systemVariables.DatabaseServerRunningOS = DatabaseServerRunningOS.Solaris;
			else if (dbms_utility_port_string.Contains("VMS", StringComparison.OrdinalIgnoreCase))
				systemVariables.DatabaseServerRunningOS = DatabaseServerRunningOS.OpenVMS;
			else if (dbms_utility_port_string.Contains("AIX", StringComparison.OrdinalIgnoreCase)
						|| dbms_utility_port_string.Contains("RS", StringComparison.OrdinalIgnoreCase))
				systemVariables.DatabaseServerRunningOS = DatabaseServerRunningOS.Aix;
		}
	}
}
