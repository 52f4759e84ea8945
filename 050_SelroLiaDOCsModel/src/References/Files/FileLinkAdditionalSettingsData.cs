/*
 * Holds a set of file-link options (two strings and five flags) as a settings object for the
 * class-group settings base type, and turns them to and from a single XML element. Serialize
 * writes only non-empty strings and true flags as attributes. Deserialize reads that element back
 * and resets any missing attribute to an empty string or false. Because of this, a round trip
 * restores the constructor defaults for whatever was left out. Equality covers all seven values.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Files
{
	public class FileLinkAdditionalSettingsData : ClassGroupSettings
	{
		public static readonly Guid Id = new Guid( "5BB9320D-2D44-4DA6-A5D2-91C78920346F" );

		/// <summary>
		/// These defaults match the values Serialize leaves out, so a fresh instance serializes to
		/// a bare element with no attributes.
		/// </summary>
		public FileLinkAdditionalSettingsData()
		{
			DefaultPath = String.Empty;
			DefaultFileName = String.Empty;
			CreateUserSubfolder = false;
			ShowSelectFolderDialog = false;
			PathIsMacro = false;
			FileNameIsMacro = false;
			ForbidSelectionFromOtherFolders = false;
		}

		public string DefaultPath
		{
			get;
			set;
		}

		public string DefaultFileName
		{
			get;
			set;
		}

		public bool CreateUserSubfolder
		{
			get;
			set;
		}

		public bool ShowSelectFolderDialog
		{
			get;
			set;
		}

		public bool ForbidSelectionFromOtherFolders
		{
			get;
			set;
		}

		public bool PathIsMacro
		{
			get;
			set;
		}

		public bool FileNameIsMacro
		{
			get;
			set;
		}

		/// <summary>
		/// Strings go through String.Compare, which is case-sensitive and treats two nulls as
		/// equal. Flags compare directly.
		/// </summary>
		public override bool Equals( object obj )
		{
			FileLinkAdditionalSettingsData settings = obj as FileLinkAdditionalSettingsData;
			if ( (object)settings == null )
			{
				return false;
			}

			return String.Compare( DefaultPath, settings.DefaultPath ) == 0 &&
				   String.Compare( DefaultFileName, settings.DefaultFileName ) == 0 &&
				   CreateUserSubfolder == settings.CreateUserSubfolder &&
				   ShowSelectFolderDialog == settings.ShowSelectFolderDialog &&
				   PathIsMacro == settings.PathIsMacro &&
				   FileNameIsMacro == settings.FileNameIsMacro &&
				   ForbidSelectionFromOtherFolders == settings.ForbidSelectionFromOtherFolders;
		}

		public override int GetHashCode()
		{
			return DefaultPath.GetHashCode() ^
				   DefaultFileName.GetHashCode() ^
				   CreateUserSubfolder.GetHashCode() ^
				   ShowSelectFolderDialog.GetHashCode() ^
				   PathIsMacro.GetHashCode() ^
				   FileNameIsMacro.GetHashCode() ^
				   ForbidSelectionFromOtherFolders.GetHashCode();
		}

		/// <summary>
		/// Object.Equals returns true when both sides are null and false when only one is, so the
		/// overridden Equals is called only with two non-null operands.
		/// </summary>
		public static bool operator ==( FileLinkAdditionalSettingsData x, FileLinkAdditionalSettingsData y )
		{
			return Object.Equals( x, y );
		}

		public static bool operator !=( FileLinkAdditionalSettingsData x, FileLinkAdditionalSettingsData y )
		{
			return !( x == y );
		}

		/// <summary>
		/// The XML declaration is omitted so that the element is the first node Deserialize reads.
		/// </summary>
		public override string Serialize()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			settings.Indent = true;
			settings.OmitXmlDeclaration = true;

			StringBuilder buffer = new StringBuilder();

			using ( XmlWriter xmlWriter = XmlWriter.Create( buffer, settings ) )
			{
				xmlWriter.WriteStartElement( "FileLinkAdditionalSettingsData" );

				if ( !String.IsNullOrEmpty( DefaultPath ) )
					xmlWriter.WriteAttributeString( "DefaultPath", DefaultPath );
				if ( !String.IsNullOrEmpty( DefaultFileName ) )
					xmlWriter.WriteAttributeString( "DefaultFileName", DefaultFileName );
				// A flag is written only when set, with the value bool.ToString() gives, "True".
				// An object with only PathIsMacro set yields a PathIsMacro="True" attribute and
				// nothing else.
				if ( CreateUserSubfolder )
					xmlWriter.WriteAttributeString( "CreateUserSubfolder", true.ToString() );
				if ( ShowSelectFolderDialog )
					xmlWriter.WriteAttributeString( "ShowSelectFolderDialog", true.ToString() );
				if ( PathIsMacro )
					xmlWriter.WriteAttributeString( "PathIsMacro", true.ToString() );
				if ( FileNameIsMacro )
					xmlWriter.WriteAttributeString( "FileNameIsMacro", true.ToString() );
				if ( ForbidSelectionFromOtherFolders )
					xmlWriter.WriteAttributeString( "ForbidSelectionFromOtherFolders", true.ToString() );

				xmlWriter.WriteEndElement();
			}

			return buffer.ToString();
		}

		public override void Deserialize( string data )
		{
			// Null or empty input leaves every current value unchanged rather than resetting to
			// defaults.
			if ( String.IsNullOrEmpty( data ) )
			{
				return;
			}

			using ( StringReader stringReader = new StringReader( data ) )
			using ( XmlReader xmlReader = XmlReader.Create( stringReader ) )
			{
				// Attributes are read from the first node, which Serialize makes the element
				// itself.
				if ( xmlReader.Read() )
				{
					DefaultPath = xmlReader.GetAttribute( "DefaultPath" ) ?? string.Empty;
					DefaultFileName = xmlReader.GetAttribute( "DefaultFileName" ) ?? string.Empty;
					// Only the exact text "True" sets a flag, so a missing attribute or "true" in
					// lowercase gives false.
					CreateUserSubfolder = xmlReader.GetAttribute( "CreateUserSubfolder" ) == true.ToString();
					ShowSelectFolderDialog = xmlReader.GetAttribute( "ShowSelectFolderDialog" ) == true.ToString();
					PathIsMacro = xmlReader.GetAttribute( "PathIsMacro" ) == true.ToString();
					FileNameIsMacro = xmlReader.GetAttribute( "FileNameIsMacro" ) == true.ToString();
					ForbidSelectionFromOtherFolders = xmlReader.GetAttribute( "ForbidSelectionFromOtherFolders" ) == true.ToString();

					// This checks the element name after the values are already assigned. A wrong
					// name throws an XmlException, but the properties keep the values just read.
					xmlReader.ReadStartElement( "FileLinkAdditionalSettingsData" );
				}
			}
		}
	}
}
