/*
 * Extends export settings along a reference path. Each item is passed to
 * ExportLoadSettingsCalculation.Add with the settings reached so far, and the walk stops at the
 * first item for which Add returns null. The last settings obtained are returned, and an empty
 * path returns the given settings.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Internal.DataExchange;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
	public static class ExportReferencePathExtensions
	{
		public static ExportSettings AddToExportSettings( this ReferencePath path, ExportSettings settings )
		{
			if ( path == null )
				throw new ArgumentNullException( nameof( path ) );

			ExportSettings currentSettings = settings;

			if ( path.Count == 0 )
			    return currentSettings;

			int start = 0;
			
			// A leading group item for the master group is skipped because the starting settings
			// already stand for it.
			if ( path[0] is GroupPathItem groupPathItem && groupPathItem.Group == settings.MasterGroup )
				start = 1;

			foreach ( PathItem pathItem in path.Skip( start ) )
			{
				ExportSettings newSettings = ExportLoadSettingsCalculation.Add( pathItem, currentSettings );

				if ( newSettings is null )
					break;

				currentSettings = newSettings;
			}

			return currentSettings;
		}
	}
}
