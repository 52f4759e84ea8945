/*
 * Imports reference data from an XML file, or from the Content.ddx part of a package file, into
 * the database through XmlImportGateway. Run builds an ImportContext, opens the input with
 * OpenStream, and for file references also sets up source and destination file providers before
 * calling Import. While Import runs, the gateway raises Process, and importGateway_Process turns
 * its state into progress counters and message lines for OnRunning. The stream, package and
 * gateway fields are shared by these methods, so counters are only meaningful while Run is in
 * progress. A second-stage action reads the loop groups stored by its first-stage partner, so the
 * first stage has to run before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ImportReferencesAction : SetupAction
	{
		/// <summary>
		/// Must point to the first-stage action when this action runs with
		/// SetupLoopMode.SecondStage; Run reads that action's stored loop groups without checking
		/// for null.
		/// </summary>
		public ImportReferencesAction UpdateLoopFirstStageAction { get; set; }

		public ImportReferencesAction(
			string fileName,
			SpecialReference special,
			SetupLoopMode loopMode,
			AppendModeOverride appendOverride,
			List<ReferenceFolder> folders,
			ExternalDataContainer externalData,
			int oldDatabseVersion,
			bool ignoreNomenclatureErrors
		)
		{
			this._fileName = fileName;
			this._special = special;
			this._loopMode = loopMode;
			this._override = appendOverride;
			this._folders = folders;
			this._externalData = externalData;
			this._oldDatabseVersion = oldDatabseVersion;
			this._ignoreNomenclatureErrors = ignoreNomenclatureErrors;
		}

		/// <summary>
		/// Fills context.DestinationFileProviders with one LocalStorageFileProvider for each
		/// storage row of the FileServers parameter group. Each row is keyed by its object id and
		/// resolved to a path in the local file server configuration. It leaves the map unchanged
		/// when it already has entries or when the group does not exist, and throws when a row
		/// names a storage that the configuration lacks.
		/// </summary>
		private void InitializeDestinationFileProviders( ImportContext context )
		{
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( InitializeDestinationFileProviders )}() ..." );

			// An earlier call on the same context already filled the map, so nothing is loaded
			// again.
			if ( context.DestinationFileProviders.Count != 0 )
			{
				ToolkitLogger.NLog.Trace( $"... context.DestinationFileProviders.Count = {context.DestinationFileProviders.Count}" );
				ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( InitializeDestinationFileProviders )}() DONE" );
				return;
			}

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( this._importGateway );

			ParameterGroup group = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.FileServers, false, true );

			if ( group == null )
			{
				ToolkitLogger.NLog.Trace( "... group == null" );
				ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( InitializeDestinationFileProviders )}() DONE" );
				return;
			}

			// The load settings come from the group's whole parameter tree, slave links included,
			// so each storage row arrives with all of its parameter values.
			DataLoadSettings loadSettings = new DataLoadSettings( parameterGroupsGateway.GetParameterGroupTree( group.Key, ParameterGroupsGateway.IncludeSlaveLinks.All, true ) );

			ReferenceDataObjectCollection storages = new ReferenceGateway( parameterGroupsGateway, group ).GetReferenceData( loadSettings );

			ParameterInfo defaultParameter = group.Parameters.Find( new Guid( "daec5e53-89e1-4cff-b9f4-fd7c9441aabd" ) );
			ParameterInfo storageParameter = group.Parameters.Find( new Guid( "15e60aad-d5ba-40c9-8e80-6e3062a884b4" ) );

			ToolkitLogger.NLog.Trace( "... FileServerConfig.ServerConfiguration().Load()" );

			FileServerConfig.ServerConfiguration config = new FileServerConfig.ServerConfiguration();
			config.Load();

			// defaultStorage is only written to the trace log; the loop below handles every
			// storage the same way, default or not.
			ReferenceDataObject defaultStorage = storages.SingleOrDefault( obj => (bool)obj.Parameters.SingleOrDefault( p => p.ParameterId == defaultParameter.Key.Id ).Value );

			ToolkitLogger.NLog.Trace( $"... defaultStorage = {defaultStorage}" );

			foreach ( ReferenceDataObject storage in storages )
			{
				ToolkitLogger.NLog.Trace( $"... foreach storage = {storage}" );

				// The storageParameter value of the row is the storage name; it is matched without
				// regard to case against the names in the loaded configuration.
				string s = storage.Parameters.SingleOrDefault( p => p.ParameterId == storageParameter.Key.Id ).Value.ToString();

				FileServerConfig.ServerConfiguration.Storage item = config.Storages.FirstOrDefault( p => string.Compare( p.Name, s, true ) == 0 );

				ToolkitLogger.NLog.Trace( $"... FileServerConfig.ServerConfiguration.Storage item = {item}" );

				if ( item == null )
				{
					throw new InvalidOperationException( "File storage not found" );
				}

				context.DestinationFileProviders.Add( storage.Key.Id, new LocalStorageFileProvider( item.Path ) );

				ToolkitLogger.NLog.Trace( $"... storage.Key.Id = {storage.Key.Id}" );
				ToolkitLogger.NLog.Trace( $"... item.Path = {item.Path}" );
			}

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( InitializeDestinationFileProviders )}() DONE" );
		}

		/// <summary>
		/// Performs a single import pass. The context always starts in AppendNew mode, with the
		/// override and loop mode passed to the constructor. The finally block clears the gateway,
		/// keeps the first-stage loop groups and closes every stream even when the import throws.
		/// </summary>
		protected override void Run(
			DatabaseSession session
		)
		{
			ToolkitLogger.NLog.Trace( Environment.NewLine );
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( Run )}() ..." );
			ToolkitLogger.NLog.Trace( $"File: '{this._fileName}'" );

			ImportContext context = new ImportContext( ImportMode.AppendNew, this._override, this._loopMode );
			context.IgnoreNomenclatureErrors = this._ignoreNomenclatureErrors;

			try
			{
				// A second-stage pass reuses the groups recorded by the first stage, which copies
				// them in its own finally block.
				if ( this._loopMode == SetupLoopMode.SecondStage )
				{
					context.UpdatedLoopGroups = this.UpdateLoopFirstStageAction._updatedLoopGroups;
				}

				context.ReferenceFolders = this._folders;

				context.CreateExternalRefernceData( this._externalData );

				// The parameter group cache is cleared before the import gateway is created, so
				// this pass does not start from groups cached during earlier work.
				ParameterGroupCache.Clear();

				ToolkitLogger.NLog.Trace( "...new XmlImportGateway()" );

				this._importGateway = new XmlImportGateway( session.Database, this.DefaultSession );
				this._importGateway.OldDatabaseVersion = this._oldDatabseVersion;
				// Progress is reported only through this handler, which Import raises while it
				// runs.
				this._importGateway.Process += this.importGateway_Process;

				XmlReader reader = null;
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ConformanceLevel = ConformanceLevel.Document;
				settings.IgnoreWhitespace = true;
				settings.IgnoreComments = true;
				settings.CheckCharacters = false;

				this.OpenStream();

				ToolkitLogger.NLog.Trace( "...XmlReader.Create" );

				// The reader wraps _stream, which OpenStream set either to the plain file or to
				// the Content.ddx part of a package.
				reader = XmlReader.Create( this._stream, settings );

				if ( this._special == SpecialReference.Files )
				{
					ToolkitLogger.NLog.Trace( "...InitializeDestinationFileProviders()" );

					this.InitializeDestinationFileProviders( context );

					// A plain XML file takes its attached files from a directory next to it, named
					// after the file without its extension; for example, C:\data\Refs.xml uses
					// C:\data\Refs. A package supplies them from its own parts.
					if ( this._package == null )
					{
						string dir = Path.Combine( Path.GetDirectoryName( this._fileName ), Path.GetFileNameWithoutExtension( this._fileName ) );

						ToolkitLogger.NLog.Trace( "...new BriefcaseFileProvider()" );

						context.SourceFileProvider = new BriefcaseFileProvider( dir );
					}
					else
					{
						context.SourceFileProvider = new PackageFileProvider( this._package );
					}

					// Attached objects are imported only when at least one destination storage was
					// set up.
					this._importGateway.IncludeObjects = context.DestinationFileProviders.Count != 0;
				}

				ToolkitLogger.NLog.Trace( "..._importGateway.Import()" );

				// Disposing the reader here happens before CloseStream in the finally block closes
				// the underlying streams.
				using ( reader )
				{
					this._importGateway.Import( reader, context );
				}
			}
			finally
			{
				this._importGateway = null;

				// Only a first-stage pass keeps its loop groups, so the second-stage action that
				// points to this one can read them later.
				if ( context.LoopMode == SetupLoopMode.FirstStage )
				{
					this._updatedLoopGroups = context.UpdatedLoopGroups;
				}

				this.CloseStream();

				ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( Run )}() DONE" );
			}
		}

		/// <summary>
		/// Opens the file for reading and shares read access with others. When the file is a
		/// package, the file stream is moved to _packageStream, the package is opened over it, and
		/// _stream becomes the stream of its Content.ddx part, so callers always read the XML
		/// through _stream.
		/// </summary>
		private void OpenStream()
		{
			ToolkitLogger.NLog.Trace( Environment.NewLine );
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( OpenStream )}({this._fileName}) ..." );

			this._stream = new FileStream( this._fileName, FileMode.Open, FileAccess.Read, FileShare.Read );

			this._package = null;

			if ( Common.ProductConfiguration.IsPackageStream( this._stream ) )
			{
				ToolkitLogger.NLog.Trace( "...IsPackageStream()" );

				this._packageStream = this._stream;

				this._package = Package.Open( this._packageStream, FileMode.Open, FileAccess.Read );

				Uri uri = PackUriHelper.CreatePartUri( new Uri( "Content.ddx", UriKind.Relative ) );

				PackagePart part = this._package.GetPart( uri );

				this._stream = part.GetStream();

				ToolkitLogger.NLog.Trace( $"_stream != null: {this._stream != null}" );
			}

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( OpenStream )}() DONE" );
		}

		/// <summary>
		/// Closes the part or file stream first, then the package and then the underlying file
		/// stream, and nulls all three fields. OpenStream can then run again, and SelfWeight can
		/// tell whether a stream is already open.
		/// </summary>
		private void CloseStream()
		{
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( CloseStream )}() ..." );

			if ( this._stream != null )
			{
				this._stream.Close();
			}

			if ( this._package != null )
			{
				this._package.Close();
			}

			if ( this._packageStream != null )
			{
				this._packageStream.Close();
			}

			this._stream = null;
			this._package = null;
			this._packageStream = null;

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( CloseStream )}() DONE" );

			ToolkitLogger.NLog.Trace( Environment.NewLine );
		}

		/// <summary>
		/// Handler for the gateway's Process event. It sets the thread culture, fills the progress
		/// counters, collects name and failure messages, and raises OnRunning with them. Messages
		/// stays unset when nothing was collected.
		/// </summary>
		private void importGateway_Process(
			Dictionary<object, int> failedObjects,
			ReferenceGateway referenceGateway,
			ObjectNameCollection objectNames,
			ImportPartObjectNames objectNamesType
		)
		{
			ProductConfiguration.SetCurrentThreadCulture();

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.importGateway_Process )}() ..." );

			ActionEventArgs args = new ActionEventArgs( this );

			this.InitializeCounters( args );

			List<string> messages = new List<string>();

			this.AppendObjectNamesMessages( objectNames, objectNamesType, messages );
			this.AppendFailedObjects( failedObjects, messages );

			if ( messages.Count != 0 )
			{
				args.Messages = messages.ToArray();
			}

			ToolkitLogger.NLog.Trace( "...OnRunning()" );

			this.OnRunning( args );

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.importGateway_Process )}() DONE" );
		}

		private void AppendFailedObjects(
			Dictionary<object, int> failedObjects,
			List<string> messages
		)
		{
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.AppendFailedObjects )}() ..." );

			if ( failedObjects != null && failedObjects.Count != 0 )
			{
				// Only the count of skipped objects is reported, indented by four spaces; the
				// dictionary's keys and values are not used.
				messages.Add( "    " + string.Format( Properties.Resources.ObjectsSkipped, failedObjects.Count ) );

				ToolkitLogger.NLog.Trace( string.Format( Properties.Resources.ObjectsSkipped, failedObjects.Count ) );
			}

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.AppendFailedObjects )}() DONE" );
		}

		private void AppendObjectNamesMessages(
			ObjectNameCollection objectNames,
			ImportPartObjectNames objectNamesType,
			List<string> messages
		)
		{
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.AppendObjectNamesMessages )}() ..." );

			if ( objectNames == null || objectNames.IsEmpty )
			{
				ToolkitLogger.NLog.Trace( "... objectNames == null || objectNames.IsEmpty" );
				ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.AppendObjectNamesMessages )}() DONE" );
				return;
			}

			// Capacity is raised once to hold one message per name, because each branch below adds
			// at most one message per entry.
			messages.Capacity = messages.Count + objectNames.Count;

			switch ( objectNamesType )
			{
				case ImportPartObjectNames.Installed:
					foreach ( KeyValuePair<string, ReferenceImportType> pair in objectNames )
					{
						switch ( pair.Value )
						{
							case ReferenceImportType.Append:
							{
								string m = string.Format( Properties.Resources.InstallReference, pair.Key );

								// Staged runs add a stage number to the message: 1 for FirstStage
								// and 2 for any other non-default mode.
								if ( this._loopMode != SetupLoopMode.Default )
								{
									m = string.Format( Properties.Resources.Stage, m, this._loopMode == SetupLoopMode.FirstStage ? 1 : 2 );
								}

								messages.Add( m );

								ToolkitLogger.NLog.Trace( m );

								break;
							}

							case ReferenceImportType.Update:
							{
								string m = string.Format( Properties.Resources.UpdateReference, pair.Key );

								if ( this._loopMode != SetupLoopMode.Default )
								{
									m = string.Format( Properties.Resources.Stage, m, this._loopMode == SetupLoopMode.FirstStage ? 1 : 2 );
								}

								messages.Add( m );

								ToolkitLogger.NLog.Trace( m );

								break;
							}

							// Adding objects to an existing reference is reported without a stage
							// suffix, unlike Append and Update.
							case ReferenceImportType.AppendObjects:
							{
								string m = string.Format( Properties.Resources.AddObjectsToReference, pair.Key );

								messages.Add( m );

								ToolkitLogger.NLog.Trace( m );

								break;
							}
						}
					}

					break;

				case ImportPartObjectNames.NotFound:
					foreach ( string objectName in objectNames.GetNames() )
					{
						messages.Add( "    " + string.Format( Properties.Resources.ReferenceNotFound, objectName ) );

						ToolkitLogger.NLog.Trace( string.Format( Properties.Resources.ReferenceNotFound, objectName ) );
					}

					break;

				case ImportPartObjectNames.FailedToAssignAccess:
					foreach ( KeyValuePair<string, ReferenceImportType> pair in objectNames )
					{
						string m = string.Format( Properties.Resources.FailedToAssignAccesses, pair.Key );

						// The import type gives the reason for the failure: Update means the
						// rights to change access were missing, and AppendObjects means the object
						// was not found. Other types get no reason.
						switch ( pair.Value )
						{
							case ReferenceImportType.Update:
								m += " - " + Properties.Resources.NoRightsToChangeAccessRefinement;
								break;

							case ReferenceImportType.AppendObjects:
								m += " - " + Properties.Resources.ObjectNotFoundRefinement;
								break;
						}

						messages.Add( m );

						ToolkitLogger.NLog.Trace( m );
					}

					break;
			}

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.AppendObjectNamesMessages )}() DONE" );
		}

		/// <summary>
		/// Maps import progress onto one scale of TotalCount = Length / 100000. Reading reference
		/// data fills the first half through Position / 200000, and the object stage fills the
		/// second half in proportion to ObjectsCount out of ObjectsTotal. It needs _importGateway,
		/// so it only works while Run is in progress.
		/// </summary>
		private void InitializeCounters( ActionEventArgs args )
		{
			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.InitializeCounters )}() ..." );

			if ( this._stream == null )
			{
				ToolkitLogger.NLog.Trace( "... _stream == null" );
				ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.InitializeCounters )}() DONE" );
				return;
			}

			args.TotalCount = (int)( this._stream.Length / 100000L );

			if ( this._importGateway.Stage == ImportStage.ReadReferenceData )
			{
				args.Counter = (int)( this._stream.Position / 200000L );
			}
			else if ( this._importGateway.ObjectsTotal != 0 )
			{
				// Example with a 5,000,000-byte stream, 1000 objects and 400 imported: TotalCount
				// is 50, and Counter = 25 + (5,000,000 / 1000 * 400 / 200000) = 25 + 10 = 35. The
				// division by ObjectsTotal is done first, in long arithmetic.
				args.Counter = args.TotalCount / 2 + (int)( this._stream.Length / this._importGateway.ObjectsTotal * this._importGateway.ObjectsCount / 200000L );
			}
			else
			{
				// With no objects to import, progress is shown as complete.
				args.Counter = args.TotalCount;
			}

			ToolkitLogger.NLog.Trace( $"{nameof( ImportReferencesAction )}.{nameof( this.InitializeCounters )}() DONE" );
		}

		/// <summary>
		/// Weight in units of 100,000 bytes of the input stream, so a 2,500,000-byte file gives 25.
		/// The result is cached, but a file under 100,000 bytes yields 0, is not cached and is
		/// measured again on each call.
		/// </summary>
		public override int SelfWeight
		{
			get
			{
				if ( this._selfWeight != 0 )
				{
					return this._selfWeight;
				}

				// If no stream is open, the property opens one just for the measurement and closes
				// it again; a stream that Run has open is left untouched.
				bool closeStream = this._stream == null;

				try
				{
					if ( closeStream )
					{
						this.OpenStream();
					}

					return this._selfWeight = (int)( this._stream.Length / 100000L );
				}
				finally
				{
					if ( closeStream )
					{
						this.CloseStream();
					}
				}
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
		private SpecialReference _special;
		private SetupLoopMode _loopMode;
		private AppendModeOverride _override;
		private List<ReferenceFolder> _folders;
		private Package _package;
		private Stream _stream;
		private Stream _packageStream;
		private XmlImportGateway _importGateway;
		private ExternalDataContainer _externalData;
		private int _oldDatabseVersion;
		private int _selfWeight;
		/// <summary>
		/// Set only by a first-stage pass and read by the second-stage action through
		/// UpdateLoopFirstStageAction.
		/// </summary>
		private Dictionary<Guid, ReferenceImportType> _updatedLoopGroups;
		private bool _ignoreNomenclatureErrors;
	}
}
