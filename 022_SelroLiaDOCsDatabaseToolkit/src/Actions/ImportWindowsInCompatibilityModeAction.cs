/*
 * Syncs the database's list of windows in compatibility mode with WindowsInCompatibilityMode.xml
 * in the setup configuration folder. A Window element whose Excluded attribute is exactly "True"
 * is removed from the list, and any other Window with a valid Guid is added. Elements with a
 * missing or unparsable Guid are skipped. The list is written back only when it changes; for
 * example, current {A, B} with A excluded and C included becomes {B, C}.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ImportWindowsInCompatibilityModeAction : SetupAction
	{
		public ImportWindowsInCompatibilityModeAction( string setupConfigurationPath )
		{
			this._fileName = Path.Combine( setupConfigurationPath, "WindowsInCompatibilityMode.xml" );
		}

		protected override void Run( DatabaseSession session )
		{
			XDocument xDocument = XDocument.Load( this._fileName );

			List<Guid> excludedWindows = new List<Guid>();
			List<Guid> includedWindows = new List<Guid>();

			foreach ( XElement windowElement in xDocument.Root.Descendants( "Window" ) )
			{
				XAttribute windowGuidAttribute = windowElement.Attribute( "Guid" );

				if ( windowGuidAttribute != null && Guid.TryParse( windowGuidAttribute.Value, out Guid windowGuid ) )
				{
					// The comparison is ordinal against bool.TrueString, so "true" in lower case
					// counts as included.
					if ( windowElement.Attribute( "Excluded" )?.Value == bool.TrueString )
					{
						excludedWindows.Add( windowGuid );
					}
					else
					{
						includedWindows.Add( windowGuid );
					}
				}
			}

			// A file with no usable Window entries makes no database call at all.
			if ( excludedWindows.Count == 0 && includedWindows.Count == 0 )
			{
				return;
			}

			WindowsInCompatibilityModeGateway gateway = new WindowsInCompatibilityModeGateway( this.Database, this.DefaultSession );

			List<Guid> actualWindowsInCompatibilityMode = gateway.GetWindowsInCompatibilityModeGuids();

			bool setWindows = false;

			foreach ( Guid excludedWindow in excludedWindows )
			{
				if ( actualWindowsInCompatibilityMode.Contains( excludedWindow ) )
				{
					setWindows = true;
					actualWindowsInCompatibilityMode.Remove( excludedWindow );
				}
			}

			foreach ( Guid includedWindow in includedWindows )
			{
				// The Contains check keeps a window from being added twice, even when the file
				// lists it more than once.
				if ( !actualWindowsInCompatibilityMode.Contains( includedWindow ) )
				{
					setWindows = true;
					actualWindowsInCompatibilityMode.Add( includedWindow );
				}
			}

			if ( setWindows )
			{
				gateway.SetWindowsInCompatibilityMode( actualWindowsInCompatibilityMode );
			}
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		private string _fileName;
	}
}
