/*
 * Represents a file record in DOCs and keeps its metadata parameters in step with the physical
 * copy in the local working folder and on the file server. Reads of the content go through
 * GetHeadRevision and LoadFileFromServer, which choose between three sources: the file server's
 * head revision, one specific version (when IsActualVersion is false), or a symbolic link to the
 * copy held by the parent design context. The check-out, check-in and undo hooks overridden from
 * the base class keep the working-folder file in line with the lock state. OnBeginChanges, OnSave
 * and OnCancelChanges copy, move or delete the local file whose previous location is tracked in
 * _oldPath. Static helpers record which document is being opened, either in the current user's
 * registry or through OpenDocumentManager, and most server operations come as sync and async pairs
 * that follow the same steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.FileServers;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.FileServers;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Files.Representation;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.TypicalRepresentations;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References.Files
{
	using Resources = SelroLia.DOCs.Resources;
	/// <summary>
	/// Объект, представляющий файл в DOCs.
	/// </summary>
	public class FileObject : FileReferenceObject
	{
		/// <summary>
		/// Объект, представляющий файл в DOCs.
		/// </summary>
		internal FileObject(FileReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// When this is set, OnCheckingIn uploads this stream instead of the working-folder file.
		/// The property is cleared before the upload starts, so the stream is used for one check-in
		/// only, even if the upload throws.
		/// </summary>
		internal Stream DataStream { get; set; }

		/// <summary>
		/// Возвращает значение, показывающее, является ли объект файлом.
		/// </summary>
		public override Boolean IsFile => true;

		/// <summary>
		/// Размер файла.
		/// </summary>
		public Int64 Size => this[FieldKeys.Size].GetInt64();

		/// <summary>
		/// Дата последнего изменения файла.
		/// </summary>
		public DateTime LastChangeDate => this[FieldKeys.LastChangeDate].GetDateTime();

		/// <summary>
		/// Содержит ли файл присоединённые файлы.
		/// </summary>
		public Boolean HasLinkedFiles => this[FieldKeys.HasLinkedFiles].GetBoolean();

		/// <summary>
		/// Возвращает значение, показывающее, были ли изменены свойства объекта.
		/// </summary>
		public override Boolean IsModified => base.IsModified || IsModifiedFile();

		/// <summary>
		/// Возвращает значение, показывающее, были ли изменены свойства объекта, и не отменены ли изменения.
		/// </summary>
		public override Boolean IsChanged => IsModified || base.IsChanged;

        /// <summary>
        /// Тип внешнего представления файла.
        /// </summary>
        public RepresentationType RepresentationType
        {
            get
            {
                // The stored integer is cast straight to the enum, so a value with no named member
                // passes through unchanged.
                return (RepresentationType)(this[FieldKeys.RepresentationType] as Int32Parameter).Value;
            }
            set
            {
                // Stores the enum's underlying integer in the same Int32 field that the getter
                // reads back.
                this[FieldKeys.RepresentationType].Value = (Int32)value;
            }
        }

        /// <summary>
        /// Метод генерации внешнего представления, используется для генерации из структурированного файла.
        /// </summary>
        public MethodRepresentationType MethodRepresentation
        {
            get
            {
                return (MethodRepresentationType)(this[FieldKeys.MethodRepresentation] as Int32Parameter).Value;
            }
            set
            {
                this[FieldKeys.MethodRepresentation].Value = (Int32)value;
            }
        }

        /// <summary>
        /// Код вида внешнего представления файла.
        /// </summary>
        public String RepresentationCode
        {
            get
            {
                // Reads the value through StringParameter's explicit conversion to String. The
                // backing field key is PresentationCode, although the property is named
                // RepresentationCode.
                return (String)(this[FieldKeys.PresentationCode] as StringParameter);
            }
            set
            {
                this[FieldKeys.PresentationCode].Value = value;
            }
        }

        /// <summary>
        /// Наименование вида внешнего представления файла.
        /// </summary>
        public String RepresentationName
        {
            get
            {
                return (String)(this[FieldKeys.RepresentationName] as StringParameter);
            }
            set
            {
                this[FieldKeys.RepresentationName].Value = value;
            }
        }

        /// <summary>
        /// Уровень детализации состава.
        /// </summary>
        public Int32 LOD
        {
            get
            {
                // Backed by the LevelOfDetail field. OnLinkChanged overwrites it when a secondary
                // representation template is linked.
                return (this[FieldKeys.LevelOfDetail] as Int32Parameter).Value;
            }
            set
            {
                this[FieldKeys.LevelOfDetail].Value = value;
            }
        }

        /// <summary>
        /// Возвращает список типовых внешних представлений связанных с данным файлом.
        /// </summary>
        public List<SecondaryRepresentationReferenceObject> GetTypicalRepresentations()
        {
            // Builds a new list on every call and drops any object in the relation that is not a
            // SecondaryRepresentationReferenceObject.
            return GetObjects(RelationKeys.TypicalRepresentations).OfType<SecondaryRepresentationReferenceObject>().ToList();
        }

        /// <summary>
        /// Задаёт список типовых внешних представлений связанных с данным файлом.
        /// </summary>
        public void SetTypicalRepresentations(ICollection<SecondaryRepresentationReferenceObject> secondaryRepresentations)
        {
            // Adds each item without clearing the relation first, so repeated calls add to the
            // existing links. SetLinkedFiles, by contrast, clears before adding. A null collection
            // throws from the foreach.
            foreach (var typicalRepresentation in secondaryRepresentations)
            {
                AddLinkedObject(RelationKeys.TypicalRepresentations, typicalRepresentation);
            }
        }

        /// <summary>
        /// Возвращает файлы внешних предствлений.
        /// </summary>
        public List<FileObject> GetSecondaryFileRepresentations()
        {
            // Reads the swapped side of the MasterFile relation, that is, the files that point at
            // this one as their master. Only FileObject instances are kept.
            return Links.SwappedToMany[RelationKeys.MasterFile].Objects.OfType<FileObject>().ToList();
        }

        /// <summary>
        /// Задаёт файлы внешних предствлений.
        /// </summary>
        public void SetSecondaryFileRepresentations(IEnumerable<FileObject> secondaryFiles)
        {
            // The swapped link is cast to OneToManyLink so that objects can be added to it.
            // Existing entries are kept, and each call only adds.
            var oneToManyLink = (OneToManyLink)Links.SwappedToMany[RelationKeys.MasterFile];
            foreach (var file in secondaryFiles)
            {
                oneToManyLink.AddLinkedObject(file);
            }
        }

        /// <summary>
        /// Задаёт оригинальный файл.
        /// </summary>
        public void SetMasterFile(FileObject masterFile)
        {
            // Sets the forward side of the MasterFile relation, the same relation that
            // GetSecondaryFileRepresentations reads from the swapped side.
            SetLinkedObject(RelationKeys.MasterFile, masterFile);
        }

        /// <summary>
        /// Возвращает оригинальный файл.
        /// </summary>
        public FileObject GetMasterFile()
        {
            return (FileObject)GetObject(RelationKeys.MasterFile);
        }


        /// <summary>
        /// Задает шаблон внешнего представления
        /// </summary>
        public void SetRepresentationTemplate(TypicalRepresentationsReferenceObject typicalRepresentation)
        {
            SetLinkedObject(RelationKeys.RepresentationTemplateLink, typicalRepresentation);
        }

        /// <summary>
        /// Возвращает шаблон внешнего представления
        /// </summary>
        public TypicalRepresentationsReferenceObject GetRepresentationTemplate()
        {
            return (TypicalRepresentationsReferenceObject)GetObject(RelationKeys.RepresentationTemplateLink);
        }

        /// <summary>
        /// Метод, вызываемый при любом изменении ссылок на другие объекты.
        /// Не вызывается при изменениях в объектах.
        /// </summary>
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            // The base handling runs for every link change before the filter below, so only the
            // extra field copying is limited to the template link.
            base.OnLinkChanged(link, addedObject, removedObject);

            // Any relation other than the representation template link returns here after the base
            // handling.
            if (link.LinkGroup.Guid != RelationKeys.RepresentationTemplateLink)
            {
                return;
            }

            // A secondary representation template copies its code, name and LOD onto this file.
            // When a template is only removed, addedObject matches neither branch and the fields
            // keep their values.
            if (addedObject is SecondaryRepresentationReferenceObject secondaryRepresentation)
            {
                RepresentationCode = secondaryRepresentation.PresentationCode;
                RepresentationName = secondaryRepresentation.Name;
                LOD = secondaryRepresentation.LOD;
            }
            else if (addedObject is MasterFileReferenceObject masterFileRepresentation)
            {
                // A master file template copies its name and code but not LOD. Its default
                // secondary representations are then added as typical representations. An empty
                // default list leaves the typical representations untouched.
                RepresentationName = masterFileRepresentation.Name;
                RepresentationCode = masterFileRepresentation.PresentationCode;
                List<SecondaryRepresentationReferenceObject> defaultRepresentations =
                    masterFileRepresentation.GetDefaultSecondaryRepresentations();
                if (defaultRepresentations.Count > 0)
                {
                    SetTypicalRepresentations(defaultRepresentations);
                }
            }
        }

		/// <summary>
		/// Возвращает список файлов присоединённых к данному файлу.
		/// </summary>
		public List<FileReferenceObject> GetLinkedFiles()
		{
			return GetObjects(RelationKeys.LinkedFiles).OfType<FileReferenceObject>().ToList();
		}

		/// <summary>
		/// Возвращает список файлов присоединённых к данному файлу.
		/// </summary>
		public async ValueTask<List<FileReferenceObject>> GetLinkedFilesAsync( CancellationToken token = default )
		{
			// Async counterpart of GetLinkedFiles. It awaits the relation load and then applies
			// the same FileReferenceObject filter.
			IReadOnlyList<ReferenceObject> objects = await GetObjectsAsync( RelationKeys.LinkedFiles, token ).ConfigureAwait( false );
			return objects.OfType<FileReferenceObject>().ToList();
		}

		/// <summary>
		/// Задаёт список файлов присоединённых к данному файлу.
		/// </summary>
		public void SetLinkedFiles( IEnumerable<FileReferenceObject> files )
		{
			// Clearing comes first, so a null or empty argument removes all linked files. Null
			// items inside the sequence are skipped rather than rejected.
			ClearLinks( RelationKeys.LinkedFiles );

			if ( files == null )
				return;

			foreach ( var file in files )
			{
				if ( file != null )
					AddLinkedObject( RelationKeys.LinkedFiles, file );
			}
		}

		/// <summary>
		/// Добавляет связь с присоединённым файлом.
		/// </summary>
		public FileReferenceObject AddLinkedFile( FileReferenceObject file )
		{
			// Unlike SetLinkedFiles, which skips null items, this method rejects a null argument
			// outright.
			if ( file == null )
				throw new ArgumentNullException( nameof( file ) );

			return ( FileReferenceObject )AddLinkedObject( RelationKeys.LinkedFiles, file );
		}

		/// <summary>
		/// Позволяет удалить присоединённый файл.
		/// </summary>
		/// <param name="file">Удаляемый из присоединённых список файлов.</param>
		public Boolean RemoveLinkedFile( FileReferenceObject file )
		{
			// The result of RemoveLinkedObject is returned unchanged.
			return RemoveLinkedObject( RelationKeys.LinkedFiles, file );
		}

		public override Boolean IsActualVersionDownloaded()
		{
			// With a ServerFileVersion of 0 there is no server version to compare against, so the
			// file counts as up to date without contacting the server.
			if ( ServerFileVersion == 0 )
				return true;

			// The existence check comes before the file server call. The server is then asked
			// whether the copy at the safe path matches ServerFileVersion.
			_baseObject.CheckExistence( true );

			FileServerConnection server = Reference.GetFileServer( Server );
			return server.IsActual( Server.Value.Storage, Id, GetSafePath(), ServerFileVersion, false );
		}

		public override async ValueTask<Boolean> IsActualVersionDownloadedAsync( CancellationToken token = default )
		{
			if ( ServerFileVersion == 0 )
				return true;

			await _baseObject.CheckExistenceAsync( true, token ).ConfigureAwait( false );

			FileServerConnection server = await Reference.GetFileServerAsync( Server, token ).ConfigureAwait( false );
			return await server.IsActualAsync( Server.Value.Storage, Id, GetSafePath(), ServerFileVersion, false, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Returns early for objects that are not yet saved. A version of 0 also returns early
		/// unless the object belongs to another design context, because in that case the content
		/// can still come from the parent context.
		/// </summary>
		internal override void GetHeadRevision( Boolean loadLinkedFiles, HashSet<Guid> loadedFiles = null )
		{
			if ( IsAdded )
				return;

			if ( ServerFileVersion == 0 && !IsInDifferentContext() )
				return;

			_baseObject.CheckExistence( true );

			LoadFileFromServer();

			// Linked files are loaded only when the actual version is being viewed. The
			// loadedFiles set carries each visited Guid through the recursion so that cycles stop.
			// For example, if A links B and B links A, then A records itself and loads B, B
			// records itself, finds A already in the set, and stops.
			if ( IsActualVersion && loadLinkedFiles && HasLinkedFiles )
			{
				if ( loadedFiles == null )
					loadedFiles = new HashSet<Guid>();

				loadedFiles.Add( Guid );

				List<FileReferenceObject> linkedFiles = GetLinkedFiles();
				foreach ( FileReferenceObject linkedFile in linkedFiles )
				{
					if ( loadedFiles.Contains( linkedFile.Guid ) )
						continue;

					linkedFile.GetHeadRevision( true, loadedFiles );
				}
			}
		}

		/// <summary>
		/// Async mirror of GetHeadRevision. It applies the same early returns and the same cycle
		/// guard through loadedFiles, and awaits each linked file in turn.
		/// </summary>
		internal override async ValueTask GetHeadRevisionAsync(
			Boolean loadLinkedFiles,
			HashSet<Guid> loadedFiles = null,
			CancellationToken token = default
		)
		{
			if ( IsAdded )
				return;

			if ( ServerFileVersion == 0 && !IsInDifferentContext() )
				return;

			await _baseObject.CheckExistenceAsync( true, token ).ConfigureAwait( false );

			await LoadFileFromServerAsync( token ).ConfigureAwait( false );

			if ( IsActualVersion && loadLinkedFiles && HasLinkedFiles )
			{
				if ( loadedFiles == null )
					loadedFiles = new HashSet<Guid>();

				loadedFiles.Add( Guid );

				List<FileReferenceObject> linkedFiles = GetLinkedFiles();
				foreach ( FileReferenceObject linkedFile in linkedFiles )
				{
					if ( loadedFiles.Contains( linkedFile.Guid ) )
						continue;

					await linkedFile.GetHeadRevisionAsync( true, loadedFiles, token ).ConfigureAwait( false );
				}
			}
		}

		internal void LoadFileFromServer()
		{
			// For the actual version, content comes either from the parent design context or from
			// the file server's head revision. Otherwise one specific version is written to
			// LocalPath.
			if ( IsActualVersion )
			{
				if ( Reference.ParameterGroup.SupportsDesignContexts )
				{
					var designContext = Reference.ConfigurationSettings?.ActiveDesignContext;
					// The object is taken to be in another context when an active design context
					// exists, is not the main one, and differs from the object's own
					// DesignContextId. The "is false" pattern fails when designContext is null or
					// IsMain is true, so those cases fall through to the file server.
					if ( designContext?.IsMain is false && designContext.Id != SystemFields.DesignContextId )
					{
						LoadFileFromParentContext(designContext);
						return;
					}
				}

				FileServerConnection server = Reference.GetFileServer( Server );
				server.GetHeadRevision( Server.Value.Storage, Id, GetSafePath(), ServerFileVersion, IsActualVersion );
			}
			else
			{
                // When the file is locked by another user, the source version is fetched instead
                // of the object's current version number.
                Int32 serverVersion = LockState == ReferenceObjectLockState.LockedByOtherUser
                    ? _baseObject.ObjectInfo.SourceVersion
                    : _baseObject.ObjectInfo.Version;
				GetFileVersion( LocalPath, serverVersion );
			}
		}

		/// <summary>
		/// Does nothing if a file or link already exists at the working path. Otherwise it opens a
		/// separate FileReference whose settings copy this one's but point at the parent context,
		/// finds the same Id there and loads it, which can walk further up the chain. It then links
		/// this working path to the parent's local copy.
		/// </summary>
		private void LoadFileFromParentContext(DesignContextObject designContext)
		{
			var filePath = Reference.GetFileServer(Server).GetWorkingPath(GetSafePath());
			if (File.Exists(filePath))
				return;

			var parentContext = (DesignContextObject)designContext.Parent;

			var parentContextReference = new FileReference(Reference.Connection);
			// The configuration settings are copied into a new instance, so switching
			// DesignContext does not change the settings of this object's own reference.
			parentContextReference.ConfigurationSettings = new(Reference.ConfigurationSettings);
			parentContextReference.ConfigurationSettings.DesignContext = parentContext;

			var parentContextFile = (FileObject)parentContextReference.Find(Id);
			parentContextFile.LoadFileFromServer();

			FileSystemHelper.CreateSymbolicLink(filePath, parentContextFile.GetSafeLocalPath());
		}

		/// <summary>
		/// Uses the same test as the branch in LoadFileFromServer. GetHeadRevision uses it to let a
		/// file with version 0 still load from a parent context.
		/// </summary>
		private bool IsInDifferentContext()
		{
			if (!Reference.ParameterGroup.SupportsDesignContexts)
				return false;

			var designContext = Reference.ConfigurationSettings
				?.ActiveDesignContext;

			return designContext?.IsMain is false && designContext.Id != SystemFields.DesignContextId;
		}

		/// <summary>
		/// Async mirror of LoadFileFromServer. It makes the same three-way choice between the
		/// parent context, the head revision and a specific version.
		/// </summary>
		internal async ValueTask LoadFileFromServerAsync( CancellationToken token )
		{
			if ( IsActualVersion )
			{
				if (Reference.ParameterGroup.SupportsDesignContexts)
				{
					var designContext = Reference.ConfigurationSettings?.ActiveDesignContext;
					if (designContext?.IsMain is false && designContext.Id != SystemFields.DesignContextId)
					{
						await LoadFileFromParentContextAsync(designContext, token).ConfigureAwait(false);
						return;
					}
				}

				FileServerConnection server = await Reference.GetFileServerAsync( Server, token ).ConfigureAwait( false );
				await server.GetHeadRevisionAsync( Server.Value.Storage, Id, GetSafePath(), ServerFileVersion, IsActualVersion, token )
					.ConfigureAwait( false );
			}
			else
			{
                Int32 serverVersion = LockState == ReferenceObjectLockState.LockedByOtherUser
                    ? _baseObject.ObjectInfo.SourceVersion
                    : _baseObject.ObjectInfo.Version;
				await GetFileVersionAsync( LocalPath, serverVersion, token ).ConfigureAwait( false );
			}
		}

		/// <summary>
		/// Same steps as LoadFileFromParentContext, except that the parent context is fetched with
		/// GetParentAsync and the search uses FindAsync. The working path and the link creation
		/// still use synchronous calls.
		/// </summary>
		private async Task LoadFileFromParentContextAsync(DesignContextObject designContext, CancellationToken token)
		{
			var filePath = Reference.GetFileServer(Server).GetWorkingPath(GetSafePath());
			if (File.Exists(filePath))
				return;

			var parentContext = (DesignContextObject)await designContext.GetParentAsync(token).ConfigureAwait(false);

			var parentContextReference = new FileReference(Reference.Connection);
			parentContextReference.ConfigurationSettings = new(Reference.ConfigurationSettings);
			parentContextReference.ConfigurationSettings.DesignContext = parentContext;

			var parentContextFile = (FileObject)await parentContextReference.FindAsync(Id, token).ConfigureAwait(false);
			await parentContextFile.LoadFileFromServerAsync(token).ConfigureAwait(false);

			FileSystemHelper.CreateSymbolicLink(filePath, parentContextFile.GetSafeLocalPath());
		}

		/// <summary>
		/// Позволяет получить указанную версию файла.
		/// </summary>
		public override String GetHeadRevision( String destinationPath )
		{
			// With no server version, the destination path is returned and nothing is written.
			if ( ServerFileVersion == 0 )
				return destinationPath;

			_baseObject.CheckExistence( true );

			// A non-actual version writes ObjectInfo.Version and returns destinationPath. This
			// differs from LoadFileFromServer, which may pick SourceVersion. The actual version
			// returns the path that the file server reports.
			if ( !IsActualVersion )
				GetFileVersion( destinationPath, _baseObject.ObjectInfo.Version );
			else
			{
				FileServerConnection server = Reference.GetFileServer( Server );
				return server.GetHeadRevision( Server.Value.Storage, Id, destinationPath, ServerFileVersion, IsActualVersion );
			}

			return destinationPath;
		}

		/// <summary>
		/// Async mirror of GetHeadRevision(destinationPath), with the same version choice and
		/// return values.
		/// </summary>
		public override async ValueTask<String> GetHeadRevisionAsync( String destinationPath, CancellationToken token = default )
		{
			if ( ServerFileVersion == 0 )
				return destinationPath;

			await _baseObject.CheckExistenceAsync( true, token ).ConfigureAwait( false );

			if ( !IsActualVersion )
				await GetFileVersionAsync( destinationPath, _baseObject.ObjectInfo.Version, token ).ConfigureAwait( false );
			else
			{
				FileServerConnection server = await Reference.GetFileServerAsync( Server, token ).ConfigureAwait( false );
				return await server.GetHeadRevisionAsync( Server.Value.Storage, Id, destinationPath, ServerFileVersion, IsActualVersion, token )
					.ConfigureAwait( false );
			}

			return destinationPath;
		}

		/// <summary>
		/// Получает указанную версию файла во временную папку и возвращает путь к получённой версии файла.
		/// </summary>
		/// <param name="version">Версия файла.</param>
		/// <param name="loadLinkedFiles">Загружать ли присоединённые файлы.</param>
		/// <returns>Путь к полученной версии файла.</returns>
		public String GetFileVersion( Int32 version, Boolean loadLinkedFiles = false )
		{
			// The folder name is built from the name without its extension plus the version. For
			// example, Name "Plan.dwg" with version 3 gives File_Plan_Version_3 under the temp
			// path. An existing folder with that name is deleted with all its contents first.
			string tempFolderPath = System.IO.Path.Combine(
				System.IO.Path.GetTempPath(),
				$"File_{System.IO.Path.GetFileNameWithoutExtension(Name)}_Version_{version}"
			);

			if ( Directory.Exists( tempFolderPath ) )
				Directory.Delete( tempFolderPath, true );

			Directory.CreateDirectory( tempFolderPath );

			// A fresh set is passed in so that linked-file recursion starts with nothing visited.
			return GetFileVersion( version, tempFolderPath, loadLinkedFiles, new HashSet<Guid>() );
		}

		/// <summary>
		/// Writes the version into the given folder under the first free name. Linked files are
		/// then placed alongside it, each recursing with the shared set.
		/// </summary>
		private String GetFileVersion( Int32 version, String folder, Boolean loadLinkedFiles, HashSet<Guid> loadedFiles )
		{
			String fileName = System.IO.Path.GetFileNameWithoutExtension( Name );

			// The counter starts at -1, so the first pass uses the bare name. Later passes append
			// 1, 2 and so on, giving Plan.dwg, Plan1.dwg, Plan2.dwg. The extension comes from
			// Class.Extension, not from Name.
			Int32 count = -1;
			String fullFileName;

			while ( true )
			{
				count++;

				String numberToAdd = count > 0 ? $"{fileName}{count}" : fileName;

				fullFileName = System.IO.Path.Combine( folder, $"{numberToAdd}.{Class.Extension.TrimStart( '.' )}" );

				if ( !File.Exists( fullFileName ) )
					break;
			}

			// The public overload validates the version against ServerFileVersion before anything
			// is downloaded.
			GetFileVersion( fullFileName, version );

			if ( loadLinkedFiles && HasLinkedFiles )
			{
				loadedFiles.Add( Guid );

				List<FileObject> linkedFiles = GetLinkedFiles().OfType<FileObject>().ToList();
				foreach ( FileObject linkedFile in linkedFiles )
				{
					if ( loadedFiles.Contains( linkedFile.Guid ) )
						continue;

					// The requested version is capped at each linked file's own latest version.
					// For example, with version 5 and a linked ServerFileVersion of 3, version 3
					// is fetched; with version 2, version 2 is used.
					Int32 addVersion = version > linkedFile.ServerFileVersion ? linkedFile.ServerFileVersion : version;
					linkedFile.GetFileVersion( addVersion, folder, true, loadedFiles );
				}

			}

			return fullFileName;
		}

		/// <summary>
		/// Позволяет получить указанную версию файла.
		/// </summary>
		public void GetFileVersion( String destinationPath, Int32 version )
		{
			if ( destinationPath == null )
				throw new ArgumentNullException( nameof( destinationPath ) );

			// Valid versions are 1 through ServerFileVersion. The last argument to the server
			// tells it whether the request is for the latest version. For example, with
			// ServerFileVersion 4, versions 0 and 5 throw, and version 4 is passed with true.
			if ( version < 1 || version > ServerFileVersion )
			{
				throw new ArgumentOutOfRangeException(nameof(version), String.Format(
						Resources.Strings.Messages.WrongFileVersionMessage,
						destinationPath,
						version
					)
				);
			}

			FileServerConnection server = Reference.GetFileServer( Server );

			server.GetFileVersion( Server.Value.Storage, Id, version, destinationPath, version == ServerFileVersion );
		}

		/// <summary>
		/// Async mirror of GetFileVersion(destinationPath, version), with the same range check and
		/// latest-version flag.
		/// </summary>
		public async ValueTask GetFileVersionAsync( String destinationPath, Int32 version, CancellationToken token = default )
		{
			if ( destinationPath == null )
				throw new ArgumentNullException( nameof( destinationPath ) );

			if ( version < 1 || version > ServerFileVersion )
			{
				throw new ArgumentOutOfRangeException(nameof(version), String.Format(
						Resources.Strings.Messages.WrongFileVersionMessage,
						destinationPath,
						version
					)
				);
			}

			FileServerConnection server = await Reference.GetFileServerAsync( Server, token ).ConfigureAwait( false );

			await server.GetFileVersionAsync( Server.Value.Storage, Id, version, destinationPath, version == ServerFileVersion, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Удаляет на сервере указанную версию файла.
		/// </summary>
		/// <param name="version">Версия файла.</param>
		public Boolean DeleteFileVersion( Int32 version )
		{
			// The two cases reject the same range that GetFileVersion rejects: anything below 1,
			// and any positive value above ServerFileVersion.
			switch ( version )
			{
				case < 1:
				case > 0 when version > ServerFileVersion:
					throw new ArgumentOutOfRangeException( nameof( version ) );
			}

			// Deletion is refused while IsActualVersion is true. It reaches the server only when
			// the object is not on its actual version.
			if ( IsActualVersion )
			{
				throw new InvalidOperationException(string.Format(
					Resources.Strings.Messages.CanNotDeleteActualFileVersionMessage,
					version)
				);
			}

			return Reference.GetFileServer( Server ).DeleteFileVersion( Server.Value.Storage, Id, version );
		}

		/// <summary>
		/// Async mirror of DeleteFileVersion, with the same range and IsActualVersion checks.
		/// </summary>
		public async ValueTask<Boolean> DeleteFileVersionAsync( Int32 version, CancellationToken token = default )
		{
			switch ( version )
			{
				case < 1:
				case > 0 when version > ServerFileVersion:
					throw new ArgumentOutOfRangeException( nameof( version ) );
			}

			if ( IsActualVersion )
			{
				throw new InvalidOperationException(string.Format(
					Resources.Strings.Messages.CanNotDeleteActualFileVersionMessage,
					version)
				);
			}

			FileServerConnection server = await Reference.GetFileServerAsync( Server, token ).ConfigureAwait( false );

			return await server.DeleteFileVersionAsync( Server.Value.Storage, Id, version, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// A check-out for deletion removes the working copy. A normal check-out first downloads
		/// the head revision through the base class's parameterless overload. The base result is
		/// returned in both cases.
		/// </summary>
		protected override Boolean OnCheckingOut( Boolean delete )
		{
			if (delete)
			{
				DeleteFromWorkingFolder();
			}
			else
			{
				GetHeadRevision();
			}

			return base.OnCheckingOut( delete );
		}

		/// <summary>
		/// Probes whether the working copy can be written. It clears read-only, opens the file for
		/// writing and closes it again at once. If the file is held by another process or access is
		/// denied, the exception surfaces here. The original attribute is restored in finally.
		/// </summary>
		private void CheckFileForEdit()
		{
            String path = GetSafeLocalPath();
            if ( String.IsNullOrEmpty( path ) )
                return;

            var fi = new FileInfo( path );
            if ( !fi.Exists )
                return;

            var oldValue = fi.IsReadOnly;
            fi.IsReadOnly = false;
            try
            {
				// The empty using block exists only to open and dispose the write handle as an
				// access test.
				using ( fi.OpenWrite() )
				{
				}
			}
            finally
            {
                fi.IsReadOnly = oldValue;
            }
		}

		protected override void OnCheckOut( Boolean delete )
		{
			// Only a normal check-out is registered with the file server. A check-out for deletion
			// only goes through the base class.
			if ( !delete )
				Reference.GetFileServer( Server ).CheckOut( Server.Value.Storage, Id, GetSafePath(), ServerFileVersion );

			base.OnCheckOut( delete );
		}

		protected override Boolean OnCheckingIn( Boolean keepCheckedOut )
		{
			// A file checked out for deletion is only removed from the client here. Nothing is
			// uploaded.
			if ( LockState == ReferenceObjectLockState.CheckedOutForDelete )
			{
				Reference.GetFileServer( Server ).RemoveFileFromClient( GetSafePath() );
			}
			else
			{
				if ( DataStream != null )
				{
					Stream dataStream = DataStream;
					DataStream = null;

					Reference.GetFileServer( Server ).CheckIn(
						dataStream,
						Server.Value.Storage,
						Id,
						Name.Value,
						SystemFields.Version
					);
				}
				else
				{
					// Without a stream, the working-folder file at the safe path is uploaded, and
					// keepCheckedOut is passed on to the server.
					Reference.GetFileServer( Server ).CheckIn(
						Server.Value.Storage,
						Id,
						GetSafePath(),
						SystemFields.Version,
						keepCheckedOut,
						true
					);
				}

				// Size and change date are refreshed only when SystemFields.MasterServerId is 0
				// and either value differs from the file on disk. The refresh runs inside its own
				// EditSession committed with EndChanges.
				if ( SystemFields.MasterServerId == 0 )
				{
					if ( SizeParameter.IsFileModified || LastChangeDateParameter.IsFileModified )
					{
						using ( EditSession session = new EditSession( this ) )
						{
							UpdateDynamicParameters();
							session.EndChanges();
						}
					}
				}
			}

			return base.OnCheckingIn( keepCheckedOut );
		}

		internal override DesktopOperationItem OnDesktopOperation( DesktopOperationInfo info, DesktopOperationItem parent, Boolean ignoreMultipleEntry = false )
		{
			// After the base operation, a successful check-in of a file whose class extension is
			// exactly "grn" also adds its sibling to the same operation. The sibling has the same
			// name with the "gri" extension, for example Part.grn and Part.gri, and is added only
			// if it can be checked in.
			var result = base.OnDesktopOperation( info, parent, ignoreMultipleEntry );

			if ( result != null && info.Type == DesktopOperationType.CheckIn && Class.Extension == "grn" )
			{
				// The parent's children are reloaded so the search looks at current contents
				// rather than a previously loaded list.
				Parent.Children.Reload();
				var gri = Parent.Children.OfType<FileObject>().FirstOrDefault( file => file.Name.Value == System.IO.Path.ChangeExtension( Name.Value, "gri" ) );

				if ( gri != null && gri.CanCheckIn )
					info.AddItem( gri.Reference.Id, gri.Id, result );
			}

			return result;
		}

		protected override Boolean OnUndoingCheckOut()
		{
			// The write probe runs before the base undo step, so a locked working file stops the
			// undo at this point.
			CheckFileForEdit();
			return base.OnUndoingCheckOut();
		}

		protected override void OnUndoCheckOut()
		{
			try
			{
				// When the path differs from _oldPath (compared ignoring case), the file was
				// renamed while checked out, and the copy left at the old path is deleted. The
				// server undo is then applied to the current path. The base undo always runs
				// because of finally.
				String newFilePath = GetSafePath();

				// Если файл переименовывали, то надо удалить файл по старому пути
				if ( String.Compare( newFilePath, _oldPath, StringComparison.OrdinalIgnoreCase ) != 0 )
				{
					String fullPath = Reference.GetFileServer( Server ).GetFilePath( _oldPath, true );
					if ( File.Exists( fullPath ) )
						File.Delete( fullPath );
				}

				if ( !String.IsNullOrEmpty( newFilePath ) )
					Reference.GetFileServer( Server ).UndoCheckOut( Server.Value.Storage, Id, newFilePath, ServerFileVersion );
			}
			finally
			{
				base.OnUndoCheckOut();
			}
		}

		protected override Boolean OnCheckingOutVersion( Int32 version )
		{
			// The working copy is removed, and true is returned whatever DeleteFromWorkingFolder
			// reports.
			DeleteFromWorkingFolder();
			return true;
		}

		protected override void OnCheckOutVersion( Int32 version )
		{
			// Dynamic parameters are refreshed in their own session before the selected version is
			// downloaded. The base hook runs last.
			using ( EditSession session = new EditSession( this ) )
			{
				UpdateDynamicParameters();
				session.EndChanges();
			}

			GetHeadRevision();

			base.OnCheckOutVersion( version );
		}

		public override Boolean DeleteFromWorkingFolder()
		{
			// Returns true when there is no local file. Returns false, leaving the file in place,
			// when it is checked out by the current user or is writable. Only a read-only copy is
			// removed through the file server, using Path rather than the safe path.
			String localPath = GetSafeLocalPath();

			if ( !File.Exists( localPath ) )
				return true;

			if ( IsCheckedOutByCurrentUser )
				return false;

			if ( !File.GetAttributes( localPath ).HasFlag( FileAttributes.ReadOnly ) )
				return false;

			Reference.GetFileServer( Server ).RemoveFileFromClient( Path );
			return true;
		}

		protected override void ValidateSaving()
		{
			base.ValidateSaving();

			// A file must have a parent folder, and a ParentId of 0 is rejected with a message
			// that includes the object.
			if ( _baseObject.ObjectInfo.ParentId == 0 )
				throw new InvalidOperationException(string.Format(Resources.Strings.Messages.FileObjectFolderIsNullError, this));

			ValidateName( Name, false );

			// Called only for its check, which throws when a saved, fully loaded file's path is
			// just its name.
			GetSafeLocalPath();

			// When the path changed and there is no prototype, opening _oldPath for reading throws
			// before saving if the old file is missing or locked. OnSave later moves that file.
			if ( PathChanged && Prototype == null )
			{
				var stream = new FileStream( _oldPath, FileMode.Open, FileAccess.Read );
				stream.Dispose();
			}
		}

		/// <summary>
		/// Guids of the link groups that this class reads and writes through Links and the
		/// linked-object helpers.
		/// </summary>
		public static class RelationKeys
		{
			public static readonly Guid Document = new( "9EDA1479-C00D-4d28-BD8E-0D592C873303" );
			public static readonly Guid NomenclatureObjects = new( "A1C68E96-A9E9-495d-9D90-9DC7BE2BF639" );
			public static readonly Guid LinkedFiles = new( "ECF58F8C-BC5F-453e-81D1-1B9F98AF5FC4" );
			public static readonly Guid TypicalRepresentations = new( "1667EFB6-3F16-461b-BDF8-932D624379FD" );
			public static readonly Guid MasterFile = new( "582B8530-179E-4fb1-9A59-5029A4EE634E" );
			public static readonly Guid RepresentationTemplateLink = new("ED3F44AE-F187-4576-A8F3-A57A47487C63");
		}

		/// <summary>
		/// Acts only for newly added objects created from a FileObject prototype. It computes the
		/// file path, and then either replaces a symbolic link with a real copy or copies the
		/// prototype's content.
		/// </summary>
		protected override void OnBeginChanges( Boolean isAdded )
		{
			base.OnBeginChanges( isAdded );

			if ( !isAdded || Prototype is not FileObject prototypeFile )
				return;

			SetFilePath( false );
			
			if (HandleSymbolicLink())
				return;

			CopyPrototypeFile(prototypeFile);
		}

		/// <summary>
		/// In a substitute design context, a working path that is a symbolic link is turned into an
		/// independent copy. Because File.Exists follows the link, this happens only when the
		/// link's target exists.
		/// </summary>
		private bool HandleSymbolicLink()
		{
			var localPath = GetSafeLocalPath();
			if (this.IsSubstituteInActiveDesignContext()
				&& FileSystemHelper.IsSymbolicLink(localPath)
				&& File.Exists(localPath))
			{
				FileSystemHelper.ReplaceSymbolicLinkWithFileCopy(localPath);
				return true;
			}

			return false;
		}

		/// <summary>
		/// A unique name is chosen first, which may rename the object, and the prototype's head
		/// revision is downloaded. If the prototype has no local file, nothing is copied, and
		/// OnSave later creates an empty file. _oldPath records the new local path so that OnSave
		/// and OnCancelChanges can find it.
		/// </summary>
		private void CopyPrototypeFile(FileObject prototypeFile)
		{
			var newFilePath = GenerateUniqueFileName();
			prototypeFile.GetHeadRevision();

			string sourcePath = prototypeFile.GetSafeLocalPath();
			if (File.Exists(sourcePath))
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newFilePath));
				File.Copy(sourcePath, newFilePath);
				// Read-only is cleared on the copy so the new file can be edited before its first
				// check-in.
				new FileInfo(newFilePath).IsReadOnly = false;
			}

			_oldPath = GetSafeLocalPath();
		}

		private String GenerateUniqueFileName()
		{
			// The base name and extension are taken once, before the loop, so the suffixes added
			// below do not pile up on each other.
			String fileName = System.IO.Path.GetFileNameWithoutExtension( Path );
			String extension = System.IO.Path.GetExtension( Path );

			Int32 count = 0;
			// Renames while a local file exists or the uniqueness check returns a non-null result.
			// Because of the post-increment, the first rename gives "Plan [stamp].dwg" and the
			// second gives "Plan2 [stamp].dwg". The stamp is the creation date in yyyy.MM.dd HH.mm
			// format.
			while ( File.Exists( GetSafeLocalPath() ) || _baseObject.CheckUnique( false, true ) != null )
			{
				Name.Value = fileName + ( count++ == 0 ? String.Empty : count.ToString() ) + " [" + SystemFields.CreationDate.ToString( "yyyy.MM.dd HH.mm" ) + "]" + extension;
				SetFilePath( false );
			}

			return GetSafeLocalPath();
		}

		protected override void OnCancelChanges( Boolean isAdded, ReferenceObject prototype )
		{
			// For objects created from a prototype, the copy at _oldPath is deleted, with
			// read-only cleared first. Any failure is swallowed, and the base cancel always runs.
			if ( prototype != null )
			{
				// если не получилось удалить, неважно

				try
				{
					FileInfo fi = new( _oldPath );
					if ( fi.Exists )
					{
						fi.IsReadOnly = false;
						fi.Delete();
					}
				}
				catch
				{
				}
			}

			base.OnCancelChanges( isAdded, prototype );
		}

        protected override void UpdateDynamicParameters()
        {
            // Size and change date are read from the local file after the base update.
            base.UpdateDynamicParameters();

            // Размер файла
            SizeParameter.UpdateFromFile();

            // Дата изменения файла
            LastChangeDateParameter.UpdateFromFile();

            // HasLinkedFiles is recalculated only when the LinkedFiles relation was modified. It
            // then becomes true exactly when at least one linked file remains.
            if ( Links.ToMany.IsRelationModified( RelationKeys.LinkedFiles ) )
				this[FieldKeys.HasLinkedFiles].Value = GetLinkedFiles().Count > 0;
        }

        protected override void OnSave( Boolean isAdded )
		{
			// After a rename or move, the old local file is moved to the new path. The target
			// directory is created if needed, and any file already at the target is deleted, with
			// read-only cleared first, because File.Move does not overwrite.
			if ( PathChanged && File.Exists( _oldPath ) )
			{
				DirectoryInfo di = new( System.IO.Path.GetDirectoryName( GetSafeLocalPath() ) );

				if ( !di.Exists )
					di.Create();

				String newFilePath = GetSafeLocalPath();

				FileInfo fi = new( newFilePath );

				if ( fi.Exists )
				{
					fi.IsReadOnly = false;
					fi.Delete();
				}

				File.Move( _oldPath, newFilePath );
			}

			// A new file with no local content gets an empty file created through the file server
			// before the base save runs.
			if ( isAdded && !File.Exists( GetSafeLocalPath() ) )
			{
				Reference.GetFileServer( Server ).CreateFile( GetSafePath(), new Byte[ 0 ] );
			}

			base.OnSave( isAdded );
		}

		public override void Export( String destinationPath, Boolean clearReadOnly )
		{
			// The destination is passed through PathHelper.GetLongPath before any file system
			// call.
			destinationPath = PathHelper.GetLongPath( destinationPath );

			// When the local copy is current, it is copied to the destination, overwriting any
			// existing file. Otherwise the head revision is downloaded straight to the
			// destination.
			if ( IsActualVersionDownloaded() )
			{
				DirectoryInfo di = new( System.IO.Path.GetDirectoryName( destinationPath ) );

				if ( !di.Exists )
					di.Create();

				FileInfo fi = new( destinationPath );

				// Read-only is cleared on an existing target before copying, because File.Copy
				// cannot overwrite a read-only file. An access failure is rethrown with a message
				// naming the file.
				if ( fi.Exists && fi.IsReadOnly )
				{
					try
					{
						fi.IsReadOnly = false;
					}
					catch ( UnauthorizedAccessException exception )
					{
                        throw new UnauthorizedAccessException(string.Format(
								Resources.Strings.Messages.ReplacementFileHasAttributeReadOnly,
								fi.FullName
							), exception
						);
					}
				}

				File.Copy( GetSafeLocalPath(), destinationPath, true );
			}
			else
			{
				GetHeadRevision( destinationPath );
			}

			// Read-only is cleared afterwards only on request, so by default the export keeps
			// whatever attribute the copy or download produced.
			if ( clearReadOnly )
				new FileInfo( destinationPath ).IsReadOnly = false;
		}

		// Если файл уже загружен другим пользователем, то его LockState меняется и сервер пытается прочитать файл версии 0.
		// По этой причине простое обращение к GetLocalPath приводит к проблемам.
		// SourceVersion и ServerFileVersion сделаны для обхода этой проблемы.
		private Int32 ServerFileVersion => IsCheckedOutByCurrentUser
		                                   || ( IsCheckedOut && !IsActualVersion && _baseObject.ObjectInfo.SourceVersion == 0 )
			? _baseObject.ObjectInfo.SourceVersion
			: _baseObject.ObjectInfo.Version;

		protected override void OnClearRecycleBin()
		{
			// Asks the file server to clear this file's history for its storage and safe path.
			Reference.GetFileServer( Server ).ClearFileHistory( Server.Value.Storage, Id, GetSafePath() );
		}

		/// <summary>
		/// Subkey under the current user's registry hive. It holds two kinds of values: the path as
		/// value name with the object id as data, and the object id as value name with the
		/// reference id as data.
		/// </summary>
		private const String _openningFileRegistryKey = @"Software\Top Systems\Shared Settings\Opening File Data";
		/// <summary>
		/// Static and shared across all instances. It holds the last path written by
		/// SetOpenningDocumentId so that ClearOpenningDocumentId can remove that value.
		/// </summary>
		private static volatile String _lastOpenedFilePath;

		public static void SetOpenningDocumentId( String path, Int32 objectId, Int32 referenceId )
		{
			// Registry storage is used only on Windows, and other platforms throw
			// NotSupportedException.
			if ( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
				throw new NotSupportedException();

			using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( _openningFileRegistryKey ) )
			{
				if ( key == null )
					throw new ArgumentNullException( nameof( key ) );

				// For example, path P with objectId 42 and referenceId 7 writes P=42 and "42"=7.
				// With objectId -1, only P=-1 is written.
				key.SetValue( path, objectId );

				if ( objectId != -1 )
					key.SetValue( objectId.ToString(), referenceId );
			}

			// The path is remembered only after the registry write succeeds.
			_lastOpenedFilePath = path;
		}

		public static void SetOpenDocumentContext( String path, Guid referenceObject, Int32 referenceId, String filter, String mainFileTypeInStructure, Boolean isLaunchedPdm = false )
		{
			// Forwards to the overload with a hierarchy link, passing Guid.Empty.
			SetOpenDocumentContext( path, referenceObject, Guid.Empty, referenceId, filter, mainFileTypeInStructure, isLaunchedPdm );
		}

		public static void SetOpenDocumentContext( String path, Guid referenceObject, Int32 referenceId )
		{
			// Forwards with an empty filter and an empty main file type.
			SetOpenDocumentContext( path, referenceObject, referenceId, String.Empty, String.Empty );
		}

		public static void SetOpenDocumentContext( String path, Guid referenceObject, Guid hierarchyLink, Int32 referenceId, String filter, String mainFileTypeInStructure, Boolean isLaunchedPdm = false )
		{
			// Builds the context and writes it through OpenDocumentManager, keyed by path.
			OpenDocumentManager manager = new OpenDocumentManager();
			OpenDocumentContext openDocumentContext = new OpenDocumentContext()
			{
				ReferenceObject = referenceObject,
				Reference = referenceId,
				StructureConfiguration = filter,
				MainFileTypeInStructure = mainFileTypeInStructure,
				IsLaunchedPdm = isLaunchedPdm,
				HierarchyLink = hierarchyLink,
			};
			manager.Write( path, openDocumentContext );
		}

		public static void SetOpenDocumentContext( String path, ReferenceObject nomenclatureObject, Guid hierarchyLink, String structureConfiguration, String mainFileTypeInStructure, Boolean isLaunchedPdm, Boolean isVirtualAssembly )
		{
			OpenDocumentManager manager = new OpenDocumentManager();
			// Object guid and reference id come from the nomenclature object.
			// IsSpecialConfigurationSettings is true when that object's reference has
			// SpecialConfigurationSettings.
			OpenDocumentContext openDocumentContext = new OpenDocumentContext()
			{
				ReferenceObject = nomenclatureObject.Guid,
				Reference = nomenclatureObject.Reference.Id,
				HierarchyLink = hierarchyLink,
				StructureConfiguration = structureConfiguration,
				MainFileTypeInStructure = mainFileTypeInStructure,
				IsLaunchedPdm = isLaunchedPdm,
				IsSpecialConfigurationSettings = nomenclatureObject.Reference.SpecialConfigurationSettings != null,
				IsVirtualAssembly = isVirtualAssembly,
			};
			manager.Write( path, openDocumentContext );
		}

		public static void SetOpenDocumentContext( Guid referenceObject, Guid hierarchyLink, List<(Guid, Guid)> additionalReferenceObjects, Int32 referenceId, String structureConfiguration, String mainFileTypeInStructure, Boolean isLaunchedPdm = false )
		{
			// Keyed by the object's Guid instead of a path. In each tuple, Item1 is an additional
			// object and Item2 is its hierarchy link, and a null list throws from Select.
			OpenDocumentContext openDocumentContext = new OpenDocumentContext()
			{
				ReferenceObject = referenceObject,
				HierarchyLink = hierarchyLink,
				AdditionalReferenceObjects = additionalReferenceObjects.Select(a => new AdditionalReferenceObject()
				{
					ReferenceObject = a.Item1,
					HierarchyLink = a.Item2,
				}).ToList(),
				Reference = referenceId,
				StructureConfiguration = structureConfiguration,
				MainFileTypeInStructure = mainFileTypeInStructure,
				IsLaunchedPdm = isLaunchedPdm,
			};
			OpenDocumentManager manager = new OpenDocumentManager();
			manager.Write(referenceObject, openDocumentContext);
		}

		public static void SetOpenDocumentContext( ReferenceObject referenceObject, String structureConfiguration )
		{
			// Minimal context holding only the object, its reference id and the structure
			// configuration, keyed by the object's Guid.
			OpenDocumentContext openDocumentContext = new OpenDocumentContext()
			{
				ReferenceObject = referenceObject.Guid,
				Reference = referenceObject.Reference.Id,
				StructureConfiguration = structureConfiguration,
			};
			OpenDocumentManager manager = new OpenDocumentManager();
			manager.Write(referenceObject.Guid, openDocumentContext);
		}

		public static OpenDocumentContext GetOpenDocumentContext( String path )
		{
			OpenDocumentManager manager = new OpenDocumentManager();
			// Reads the context written for this path by the path-keyed overloads.
			return manager.Read( path );
		}

		public static OpenDocumentContext GetOpenDocumentContext( Guid referenceObject )
		{
			OpenDocumentManager manager = new OpenDocumentManager();
			// Reads the context written for this Guid by the Guid-keyed overloads.
			return manager.Read( referenceObject );
		}

		public static Boolean GetOpenningObjectId( String path, out Int32 objectId, out Int32 referenceId )
		{
			// Both outputs start at -1, which is what callers see when nothing is stored.
			objectId = referenceId = -1;

			// The key is opened writable because each value found is deleted after reading, so a
			// second call for the same path returns -1. The method returns false only when the
			// subkey does not exist.
			using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( _openningFileRegistryKey, true ) )
			{
				if ( key == null )
					return false;

				Object objectIdObject = key.GetValue( path );

				if ( objectIdObject != null )
				{
					objectId = ( Int32 )objectIdObject;
					key.DeleteValue( path );
				}

				// When there is no object id, there is nothing to look up for the reference id,
				// and the call still reports success.
				if ( objectId == -1 )
					return true;

				Object referenceIdObject = key.GetValue( objectId.ToString() );

				if ( referenceIdObject != null )
				{
					referenceId = ( Int32 )referenceIdObject;
					key.DeleteValue( objectId.ToString() );
				}

				return true;
			}
		}

		public static void ClearOpenningDocumentId()
		{
			// The OpenDocumentManager store is cleared first. Then only the registry value for the
			// last path written is removed, and the objectId-to-referenceId value stays. The false
			// argument keeps DeleteValue from throwing when the value is already gone.
			OpenDocumentManager.Clear();

			if ( String.IsNullOrEmpty( _lastOpenedFilePath ) )
				return;

			using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( _openningFileRegistryKey, true ) )
			{
				if ( key == null )
					return;

				key.DeleteValue( _lastOpenedFilePath, false );
			}
		}

		public void SaveFileContext( Byte[] context, DocumentReferenceObject document )
		{
			// The Document link's loaded objects are cleared, and then the byte context is stored
			// against the given document through OneToManyLink.SetContext.
			Links.ToMany[RelationKeys.Document].Objects.Clear();
			( ( OneToManyLink )Links.ToMany[RelationKeys.Document] ).SetContext( document, context );
		}

		public Byte[] FindFileContext( DocumentReferenceObject document )
		{
			// A null document returns null without touching the links.
			if ( document == null )
				return null;

			Links.ToMany[RelationKeys.Document].Objects.Clear();

			return ( ( OneToManyLink )Links.ToMany[RelationKeys.Document] ).GetContext( document );
		}

		public FileObject CreateCopy( String newName, ReferenceObjectSaveSet saveSet )
		{
			// Copies into the file's current parent folder.
			return CreateCopy( newName, Parent, saveSet );
		}

		public FileObject CreateCopy( String newName, FolderObject parent, ReferenceObjectSaveSet saveSet )
		{
			// The head revision is downloaded first so that the prototype content exists locally
			// when the copy starts editing. The copy gets the same class, the given parent and a
			// name marked as modified, and this object is passed to AfterInitialize as its
			// prototype.
			GetHeadRevision();

			FileObject copy = ( FileObject )Reference.CreateInstanceOfReferenceObject( Class );
			copy._baseObject.Initialize( parent, Class );
			copy.Name.UpdateValue( newName );
			copy.Name.SetModified( true );
			copy.AfterInitialize( parent, this, true );

			// If adding to the save set fails, the copy's changes are cancelled and the exception
			// rethrown. A null save set returns the copy without adding it.
			try
			{
				saveSet?.Add(copy);
			}
			catch
			{
				copy.CancelChanges();
				throw;
			}

			return copy;
		}

		/// <summary>
		/// Создает дубликат файла в указанной папке.
		/// </summary>
		/// <param name="parentFolder">Папка для создания дубликата файла.</param>
		public FileObject CreateFileDuplicate( FolderObject parentFolder)
		{
			// A null target folder throws InvalidOperationException, not ArgumentNullException.
			if ( parentFolder == null )
				throw new InvalidOperationException(Resources.Strings.Messages.FolderForDuplicateFileNotSet);

			FileReference duplicateFileReference = new(Reference.Connection);
			ParameterGroup parameterGroup = duplicateFileReference.ParameterGroup;

			using ( Filter filter = new( parameterGroup ) )
			{
				// The target path is the folder path plus this file's name, for example Docs\Sub
				// with a.txt gives Docs\Sub\a.txt. Any existing record with that Path causes an
				// error.
				String duplicateFilePath = System.IO.Path.Combine( parentFolder.Path, Name );
				filter.Terms.AddTerm(
					parameterGroup.Parameters.Find( FieldKeys.Path ),
					ComparisonOperator.Equal,
					duplicateFilePath
				);

				if ( !duplicateFileReference.Find( filter ).IsNullOrEmpty() )
				{
					throw new InvalidOperationException(String.Format(
							Resources.Strings.Messages.CreateDuplicateFileError,
							duplicateFilePath ?? ""
						)
					);
				}

				GetHeadRevision();

				// The server is asked to copy this single object in duplicate mode into the
				// folder, not checked in, with linked objects but without children. A comment
				// naming the source path is attached.
				CopyObjectsParameters copyObjectsParameters = new()
				{
					Mode = CopyObjectsMode.Copy,
					IsCreateDuplicate = true,
					ReferenceId = duplicateFileReference.Id,
					Objects = new List<Int32>( 1 ) { Id },
					ParentId = parentFolder.Id,
					CheckedIn = false,
					CopyChildren = false,
					CopyLinkedObjects = true,
					Comment = $"{Resources.Strings.Texts.AutoDuplicate} '{Path}'"
				};

				ReferenceDataObject duplicateData = duplicateFileReference.Connection.Server.DuplicateFile(
					copyObjectsParameters,
					null
				);

				// A null response from the server returns null, and no file content is uploaded.
				if ( duplicateData == null )
					return null;

				var duplicateFile = (FileObject)ObjectConverter.CreateObject(
					duplicateData,
					parentFolder,
					new LoadSettings(duplicateFileReference.ParameterGroup, true)
				);

				// Built from the returned data, the new record gets its content from this file's
				// local copy, which the file server duplicates and uploads under the new Id.
				Reference.GetFileServer( duplicateFile.Server ).DuplicateAndUpload(
					duplicateFile.LocalPath,
					LocalPath,
					duplicateFile.Path,
					duplicateFile.Server.Value.Storage,
					duplicateFile.Id
				);

				return duplicateFile;
			}
		}

		/// <summary>
		/// Переместить файл в указанную папку.
		/// </summary>
		/// <param name="newParentFolder">Папка, в которую переместить файл.</param>
		public void MoveFileToFolder( FolderObject newParentFolder )
		{
			// Moving into the current parent is a no-op, and a checked-out file is refused.
			if ( Parent == newParentFolder )
				return;

			if ( IsCheckedOut )
				throw new InvalidOperationException(Resources.Strings.Messages.FileIsCheckedOutError);

			ValidateParentObject( newParentFolder, null, true );

			// Pairs the target folder id and the current name for the uniqueness check. A false
			// result returns silently without moving.
			var parameters = new Dictionary<Int32, Object>
			{
				[ -15 ] = newParentFolder._baseObject.Id,
				[ Name.ParameterInfo.Id ] = Name.Value
			};

			if ( !_baseObject.CheckUnique( parameters, true ) )
				return;

			FileReference reference = new(Reference.Connection);
			String localPath = System.IO.Path.Combine(
				reference.Connection.WorkingFolder,
				newParentFolder.Path,
				Name
			);

			// The move is refused when a local file already occupies the target working path, or
			// when a record is already found at that path.
			if ( File.Exists( localPath ) )
			{
				throw new InvalidOperationException( string.Format(
					Resources.Strings.Messages.FolderAlreadyContainsFiles,
					newParentFolder.Path,
					Name));
			}

			var existingFile = reference.FindByPath( localPath );
			if ( existingFile is not null )
			{
				throw new InvalidOperationException( string.Format(
					Resources.Strings.Messages.FolderAlreadyContainsFiles,
					newParentFolder.Path,
					existingFile.Name));
			}

			// The old path is saved before the server move because Reload and ReplaceParent change
			// Path.
			String oldFullPath = Path;

			reference.Connection.Server.MoveFileToFolder( Id, newParentFolder.Id, null );

			Reload();
			ReplaceParent( newParentFolder );

			// The content is downloaded to the new location, and the old local copy is removed
			// only when the file now sits under the new folder and its new local file exists.
			GetHeadRevision();

			if ( Parent == newParentFolder && File.Exists( LocalPath ) )
				Reference.GetFileServer( Server ).RemoveFileFromClient( oldFullPath );
		}

		internal override String GetSafeLocalPath()
		{
			// For saved, fully loaded objects, a Path equal to Name (no folder part) is rejected.
			// For example, Path a.txt with Name a.txt throws, while Docs\a.txt passes.
			if ( !IsAdded && !_baseObject.ObjectInfo.Partial && String.Compare( Path.Value, Name.Value, StringComparison.OrdinalIgnoreCase ) == 0 )
				throw new InvalidOperationException(Resources.Strings.Messages.WrongFilePath);

			return LocalPath;
		}

		internal override String GetSafePath()
		{
			// Applies the same path-equals-name check as GetSafeLocalPath, but to the
			// cross-platform form of the path.
			String path = GetCrossPlatformPath();

			if ( !IsAdded && !_baseObject.ObjectInfo.Partial && String.Compare( path, Name.Value, StringComparison.OrdinalIgnoreCase ) == 0 )
				throw new InvalidOperationException(Resources.Strings.Messages.WrongFilePath);

			return path;
		}

		public void CopyTo( FileObject destinationFile )
		{
			if ( destinationFile == null )
				throw new ArgumentNullException( nameof( destinationFile ) );

			if ( destinationFile == this )
				throw new ArgumentNullException( nameof( destinationFile ) );

			// The copy requires the destination to be in editing while this object is not.
			if ( !destinationFile.Changing || Changing )
			{
                throw new ArgumentException(string.Format(
					   Resources.Strings.Messages.WrongRefreshNotEditingObjectByEditingObject),
					   nameof(destinationFile)
				   );
			}

			if ( destinationFile.Class != Class )
                throw new ArgumentException(string.Format(
						Resources.Strings.Messages.ClassesOfObjectsAreNotEquals
					),
					nameof( destinationFile )
				);

			if ( this == destinationFile )
				return;

			// File.Delete does not throw when the file is absent, but a read-only destination copy
			// makes it throw.
			File.Delete( destinationFile.LocalPath );

			// Скоируем значения параметров из loaded-контейнера. На LastChangeDate может кинуть исключение в getter.
			foreach ( Parameter currentParameter in ParameterValues.Container.GetLoaded() )
			{
				// System and read-only parameters are skipped, as are Path and FileServerId, so
				// the destination keeps its own location and server.
				if ( currentParameter.ParameterInfo.IsSystem || currentParameter.IsReadOnly ) continue;

				if ( currentParameter.ParameterInfo.Guid == FieldKeys.Path ) continue;
				if ( currentParameter.ParameterInfo.Guid == FieldKeys.FileServerId ) continue;

				destinationFile.ParameterValues[ currentParameter.ParameterInfo.Id ].Value = currentParameter.Value;
			}

			// After the parameters, this file's head revision is downloaded and copied over the
			// destination's local file. The destination's size and date are then refreshed from
			// that copy, and finally the links are copied.
			GetHeadRevision();

			File.Copy( LocalPath, destinationFile.LocalPath, true );
			destinationFile.UpdateDynamicParameters();
			Links.CopyTo( destinationFile.Links, null );
		}

		public override Byte[] GetSigningReferenceObjectData()
		{
			// The head revision is downloaded, and the bytes returned are BitConverter's encoding
			// of the Adler32 checksum of the local copy. The signed data therefore depends only on
			// the file content, in machine byte order.
			GetHeadRevision();
			return BitConverter.GetBytes( Adler32.CalculateChecksum( new FileInfo( LocalPath ) ) );
		}

		private Boolean IsModifiedFile()
		{
			// File changes count only while the object is being edited. They are detected by
			// comparing size or change date with the file on disk.
			if ( !Changing )
				return false;

			return LastChangeDateParameter.IsFileModified || SizeParameter.IsFileModified;
		}

		protected override void OnCheckIn(bool keepCheckedOut)
		{
			// After the base check-in, a file whose representation type is MasterFile is passed
			// alone to ConversionServiceRepresentationGenerator.Generate.
			base.OnCheckIn(keepCheckedOut);

			if (RepresentationType == RepresentationType.MasterFile)
			{
				var filesToGenerate = new List<FileObject> { this };
				ConversionServiceRepresentationGenerator.Generate(filesToGenerate, false);
			}
		}
	}
}
