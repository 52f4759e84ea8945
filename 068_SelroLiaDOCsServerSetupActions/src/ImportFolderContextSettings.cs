/*
 * Moves saved folder-context grid settings from the ReferenceExplorer interface to the
 * ReferenceGrid interface. Run looks up both interface ids by name and does nothing if either is
 * missing. It then calls ReadSettings, ChangeSettings and SaveSettings in that order; they share
 * _settings, which maps the setting Guid text to its Data. ReadSettings fills the map,
 * ChangeSettings replaces it with rewritten XML, and SaveSettings writes each entry back with the
 * grid interface id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using Settings = SelroLia.DOCs.DatabaseObjects.Fields.Settings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ImportFolderContextSettings : SetupAction
	{
		/// <summary>
		/// Captures the text between the first &lt;Grid&gt; or &lt;Grid …&gt; and the closing
		/// &lt;/Grid&gt; that follows it. The captured text must begin with at least one character
		/// other than '&lt;', so a Grid element whose content starts directly with a child tag does
		/// not match.
		/// </summary>
		private readonly string _pattern = "<Grid(>| [^>]+>)(?<grid>[^<]+(<[^<]*)*?)<\\/Grid>";
		private Dictionary<string, string> _settings = new Dictionary<string, string>();
		private DatabaseSession _session;
		private Regex _regex;
		private int _explorerInterfaceId;
		private int _gridInterfaceId;

		public override bool Visible => false;

		protected override void Run( DatabaseSession session )
		{
			_session = session;

			int explorerInterfaceId;
			if ( !TryGetInterfaceId( "ReferenceExplorer", out explorerInterfaceId ) )
				return;

			int gridInterfaceId;
			if ( !TryGetInterfaceId( "ReferenceGrid", out gridInterfaceId ) )
				return;

			_explorerInterfaceId = explorerInterfaceId;
			_gridInterfaceId = gridInterfaceId;
			// _regex is created here, after both lookups succeed, because ChangeSettings depends
			// on it.
			_regex = new Regex( _pattern );

			ReadSettings();
			ChangeSettings();
			SaveSettings();
		}

		private bool TryGetInterfaceId( string interfaceName, out int id )
		{
			// Returns the key of the first SettingParameterNames row whose Name equals
			// interfaceName; -1 and false if there is no such row.
			SelectQueryBuilder query = SelectQueryBuilder.Create( SystemTables.SettingParameterNames, _session.Database );
			query.AddField( SettingParameterNames.PK );
			query.WithTerm( SettingParameterNames.Name, "=", query.Escape( interfaceName ), LogicalOperatorType.And );

			using ( DbDataReader reader = query.ExecuteReader() )
			{
				if ( reader.Read() )
				{
					id = reader.GetInt32( 0 );
					return true;
				}
			}

			id = -1;
			return false;
		}

		private void ReadSettings()
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create( SystemTables.Settings, _session.Database )
				.AddField( Settings.Guid )
				.AddField( Settings.FolderGUID )
				.AddField( Settings.ObjectID )
				.AddField( Settings.InterfaceID )
				.AddField( Settings.Data );

			// Only explorer settings tied to a folder are read: FolderGUID must be non-empty and
			// ObjectID non-zero.
			query
				.WithTerm( Settings.FolderGUID, "<>", query.Escape( Guid.Empty ), LogicalOperatorType.And )
				.WithTerm( Settings.ObjectID, "<>", query.Escape( 0 ), LogicalOperatorType.And )
				.WithTerm( Settings.InterfaceID, "=", query.Escape( _explorerInterfaceId ), LogicalOperatorType.And );

			using ( DbDataReader reader = query.ExecuteReader() )
			{
				while ( reader.Read() )
					_settings.Add( reader[0].ToString(), reader[4].ToString() );
			}
		}

		private void ChangeSettings()
		{
			var changedSettings = new Dictionary<string, string>();
			foreach ( KeyValuePair<string, string> setting in _settings )
			{
				// Only the first Grid match in each setting is used; settings without one are left
				// out of the new map and are therefore not updated.
				string grid = _regex.Match( setting.Value ).Groups["grid"].Value;
				if ( !string.IsNullOrEmpty( grid ) )
					changedSettings.Add( setting.Key, "<ReferenceGridSettingsData> " + grid + " </ReferenceGridSettingsData>" );
			}

			_settings = changedSettings;
		}

		private void SaveSettings()
		{
			foreach ( KeyValuePair<string, string> setting in _settings )
			{
				UpdateQueryBuilder query = UpdateQueryBuilder.Create( SystemTables.Settings, _session.Database );
				// Data and InterfaceID are changed in the same UPDATE, so a setting is never left
				// with rewritten data under the explorer interface.
				query.SetFieldValue( Settings.Data, query.Escape( setting.Value ), default( ParameterTypeId? ) );
				query.SetFieldValue( Settings.InterfaceID, query.Escape( _gridInterfaceId ), default( ParameterTypeId? ) );
				query.Where.AddTerm( Settings.Guid, "=", query.Escape( setting.Key ) );
				query.ExecuteNonQuery( false, IsolationLevel.Unspecified );
			}
		}

		public override string ActionComment => ServerResources.Strings.Texts.ImportFolderContextSettingsAction;
	}
}
