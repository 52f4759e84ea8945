/*
 * Moves mail attachment contents between the database Data column and a disk folder. When saving
 * to disk with no old folder, it writes each non-null blob to a file named by the row id, then
 * clears Data on every row. When saving to disk with an old folder, it moves every file from the
 * old folder into the new one. When not saving to disk, it loads each id-named file from the old
 * folder back into Data and deletes the files afterwards. Unlike the other actions here, this one
 * is visible.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.DatabaseObjects;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ChangeMailAttachmentsStorageAction : SetupAction
	{
		readonly bool _saveOnDisk;
		readonly string _folderPath;
		readonly string _oldFolderPath;

		public ChangeMailAttachmentsStorageAction( bool saveOnDisk, string folderPath, string oldFolderPath ) : base()
		{
			_saveOnDisk = saveOnDisk;
			_folderPath = folderPath;
			_oldFolderPath = oldFolderPath;
		}

		protected override void Run( DatabaseSession session )
		{
			if( _saveOnDisk )
			{
				// The target folder must already exist; it is not created, and a missing folder
				// throws before any change is made.
				if( !Directory.Exists( _folderPath ) )
					throw new DirectoryNotFoundException( _folderPath );

				if( String.IsNullOrEmpty( _oldFolderPath ) )
				{
					using( var read = SelectQueryBuilder.Create( SystemTables.MailAttachedFiles, Database )
					   .AddFields( MailAttachedFiles.PK, MailAttachedFiles.Name, MailAttachedFiles.Data ).ExecuteReader() )
					{
						while( read.Read() )
						{
							int id = read.GetInt32( 0 );
							object data = read.GetValue( 2 );
							if( !(data is System.DBNull) )
							{
								byte[] b = ( byte[] )data;
								// The file name is the row's primary key, for example row 42 gives
								// folder\42. The loading branch below finds files by this same
								// name.
								File.WriteAllBytes( Path.Combine( _folderPath, id.ToString() ), b );
							}
						}
					}

					// The update has no where term and clears Data on every row. It is wrapped in
					// a FixValue scope that sets CommandTimeout to LongOperationTimeout. It runs
					// only after all files are written, so an exception while writing leaves the
					// blobs in place.
					using( new FixValue<int>( Database, "CommandTimeout", Timeouts.LongOperationTimeout, true ) )
					{
						UpdateQueryBuilder
							.Create( SystemTables.MailAttachedFiles, Database ).UpdateWithRowLock()
								.SetFieldValue( MailAttachedFiles.Data, Database.ValuesManager.NullValueString )
									.ExecuteNonQuery();
					}
				}
				else
				{
					if( !Directory.Exists( _oldFolderPath ) )
						throw new DirectoryNotFoundException( _oldFolderPath );

					string[] files = Directory.GetFiles( _oldFolderPath );
					// Only top-level files are moved. File.Move throws if a file with the same
					// name already exists in the new folder.
					foreach( string str in files )
						File.Move( str, Path.Combine( _folderPath, Path.GetFileName( str ) ) );
				}
			}
			else
			{
				var select = SelectQueryBuilder.Create( SystemTables.MailAttachedFiles, Database )
					.AddFields( MailAttachedFiles.PK, MailAttachedFiles.Name, MailAttachedFiles.Data );

				List<string> attachedPaths = new List<string>();
				List<int> attachedIds = new List<int>();
				// The ids are collected and the reader is disposed before any update runs, so no
				// write happens while the reader is still open.
				using( var read = select.ExecuteReader() )
				{
					while( read.Read() )
						attachedIds.Add( read.GetInt32( 0 ) );
				}

				foreach( var id in attachedIds )
				{
					string path = Path.Combine( _oldFolderPath, id.ToString() );
					// Rows with no matching file are skipped and keep their current Data.
					if( File.Exists( path ) )
					{
						byte[] fileContent = File.ReadAllBytes( path );
						attachedPaths.Add( path );
						UpdateQueryBuilder update = UpdateQueryBuilder
							.Create( SystemTables.MailAttachedFiles, Database ).UpdateWithRowLock();
						update
							.SetFieldValue( MailAttachedFiles.Data, update.Escape( fileContent ) )
								.WithTerm( MailAttachedFiles.PK, OperationType.Equal, id )
								.ExecuteNonQuery();
					}
				}

				// The files are deleted only after every update has succeeded. A failure partway
				// through leaves all the files on disk.
				foreach( string path in attachedPaths )
					File.Delete( path );
			}
		}

		public override string ToString()
		{
			return Strings.Texts.MailAttachmentsMoving;
		}

		public override bool Visible
		{
			get
			{
				return true;
			}
		}

		public override string ActionComment
		{
			get
			{
				return Strings.Texts.MailAttachmentsMoving;
			}
		}
	}
}
