/*
 * Base model for entries in the file reference, both files and folders. It exposes typed
 * parameters such as server, path and name, and keeps the stored relative path in step with the
 * parent folder. It also resolves the local disk path through the file server or the version
 * store. The nested Parameters collection swaps in specialized parameter classes and makes folder
 * names read-only outside creation. The _oldPath field is captured when an edit or undo of a
 * checkout starts and cleared on save, cancel or completed undo, so PathChanged can compare before
 * and after. Download overloads funnel into abstract methods, while DeleteFromWorkingFolder,
 * Export and the downloaded-state checks throw NotSupportedException here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Model.References.Files.Storages;
using SelroLia.DOCs.Model.References.Representations;
using SelroLia.DOCs.Model.Structure;

using File = System.IO.File;

namespace SelroLia.DOCs.Model.References.Files
{
	using Resources = SelroLia.DOCs.Resources;
	public abstract class FileReferenceObject : SpecialReferenceObject<FileReference>
	{
		#region Поля

		/// <summary>
		/// Local path captured before a change starts; null means no comparison is pending, which
		/// makes PathChanged false.
		/// </summary>
		protected string _oldPath;

		#endregion Поля

		#region Вложенные типы

		/// <summary>
		/// Guids that index the parameter collection for each field; most come from
		/// SystemFileReferenceFields, the rest are fixed literals.
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Name = SystemFileReferenceFields.Name;
			public static readonly Guid Comment = Guid.Parse( "262A61A6-CA61-4404-9131-DDB992230C31" );
			public static readonly Guid Path = SystemFileReferenceFields.Path;
			public static readonly Guid Size = SystemFileReferenceFields.Size;
			public static readonly Guid LastChangeDate = SystemFileReferenceFields.LastChangeDate;
			
			public static readonly Guid FileServerId = SystemFileReferenceFields.FileServerId;

			public static readonly Guid HasLinkedFiles = Guid.Parse( "89d7db14-33b0-4458-8e27-025e3476a3de" );

			public static readonly Guid DuplicateAuthorID = SystemFileReferenceFields.DuplicateAuthorID;
			public static readonly Guid DuplicateSourceID = SystemFileReferenceFields.DuplicateSourceID;
			public static readonly Guid DuplicateDate = SystemFileReferenceFields.DuplicateDate;

			// Детализация и обозначение
			public static readonly Guid LevelOfDetail = new Guid( "6922ed4f-fbd3-494d-87c1-85cf7092213f" );
			public static readonly Guid Code = new Guid( "b2606abd-82d1-4776-80bd-b0bbfa7cfa95" );
			public static readonly Guid RepresentationType = new Guid( "80fab6f0-a46f-4d96-9813-c5dd37bc57df" );
			public static readonly Guid MethodRepresentation = new Guid( "b441f349-0e55-4fa5-ba3b-d320a681443d" );
			public static readonly Guid PresentationCode = new Guid( "5849b519-71f0-45b9-8ee2-07aed465b453" );
			public static readonly Guid RepresentationName = new Guid( "fb95d32f-cc7c-411f-b32b-4daabce36142" );
		}

		private class Parameters : ReferenceObjectParameters
		{
			public Parameters( FileReferenceObject owner )
				: base( owner )
			{
			}

			#region Свойства

			public new FileReferenceObject Object => (FileReferenceObject)base.Object;

			#endregion Свойства

			/// <summary>
			/// Chooses the parameter class by field guid: size, last change date, server and the
			/// two duplicate ids get specialized classes, which lets the casts in SizeParameter,
			/// LastChangeDateParameter and Server succeed; any other field falls back to the base
			/// factory.
			/// </summary>
			protected override Parameter CreateParameter( ParameterInfo info )
			{
				if( info.Guid == FieldKeys.Size )
					return new FileSizeParameter( this, info );

				if( info.Guid == FieldKeys.LastChangeDate )
					return new LastChangeDateParameter( this, info );

				if( info.Guid == FieldKeys.FileServerId )
					return new FileServerParameter( this, info );

				if( info.Guid == FieldKeys.DuplicateAuthorID )
					return new FileDuplicateAuthorParameter( this, info );

				if( info.Guid == FieldKeys.DuplicateSourceID )
					return new FileDuplicateSourceParameter( this, info );

				return base.CreateParameter( info );
			}

			/// <summary>
			/// A folder's name counts as read-only unless the folder is checked out for add,
			/// because an existing folder is renamed in a separate edit dialog; every other case
			/// defers to the base rule.
			/// </summary>
			public override bool IsReadOnly( ParameterInfo info )
			{
				if( info.Guid == FieldKeys.Name )
				{
					if( Object.IsFolder && Object.LockState != ReferenceObjectLockState.CheckedOutForAdd )
						return true; // В пользовательском интерфейсе поле имени файла папки считаем доступным только для чтения, переименование папок происходит во внешнем диалоге редактирования
				}

				return base.IsReadOnly( info );
			}
		}

		#endregion Вложенные типы

		internal FileReferenceObject( FileReference reference )
			: base( reference )
		{

		}

		#region Свойства

		/// <summary>
		/// Narrows the base class to FileType and throws InvalidOperationException when it is null
		/// or of another type, so callers never receive null.
		/// </summary>
		public new FileType Class
		{
			get
			{
				if( base.Class == null || !( base.Class is FileType ) )
					throw new InvalidOperationException( "base.Class is not FileType" );

				return base.Class as FileType;
			}
		}

		public new ReferenceObjectCollection<FileReferenceObject> Children => (ReferenceObjectCollection<FileReferenceObject>)base.Children;

		public virtual bool IsFile => false;

		public virtual bool IsFolder => false;

		public virtual bool IsFileContainer => false;

		/// <summary>
		/// A parent that is not a FolderObject makes this cast throw InvalidCastException.
		/// </summary>
		public new FolderObject Parent => (FolderObject)base.Parent;

		public FileServerParameter Server => (FileServerParameter)this[FieldKeys.FileServerId];

		public StringParameter Path => (StringParameter)this[FieldKeys.Path];

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public StringParameter Comment => (StringParameter)this[FieldKeys.Comment];

		public Int32Parameter Code => (Int32Parameter)this[FieldKeys.Code];

		public Int32Parameter LevelOfDetail => (Int32Parameter)this[FieldKeys.LevelOfDetail];

		/// <summary>
		/// Returns null when there is no server or the name is empty. The actual version is
		/// resolved by the file server, which also learns whether the current user holds the
		/// checkout; an older version maps to a path built from the stored version number. Either
		/// result goes through PathHelper.GetLongPath.
		/// </summary>
		public string LocalPath
		{
			get
			{
				if( Server.IsEmpty || Name.Value.Length == 0 )
					return null;

				var path = GetCrossPlatformPath();

				if( IsActualVersion )
				{
					path = Reference.GetFileServer( Server ).GetFilePath( path, IsCheckedOutByCurrentUser );
				}
				else
				{
					path = FileServerGateway.GetFileVersionPath( path, _baseObject.ObjectInfo.Version );
				}

				return PathHelper.GetLongPath( path );
			}
		}

		#endregion Свойства

		internal FileSizeParameter SizeParameter => (FileSizeParameter)this[FieldKeys.Size];

		internal LastChangeDateParameter LastChangeDateParameter => (LastChangeDateParameter)this[FieldKeys.LastChangeDate];

		#region Методы

		public virtual bool IsActualVersionDownloaded()
		{
			throw new NotSupportedException();
		}

		public virtual ValueTask<bool> IsActualVersionDownloadedAsync( CancellationToken token = default )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The stored path uses backslashes; on Linux each one becomes the platform separator, so
		/// "Docs\A\x.txt" turns into "Docs/A/x.txt". On other platforms the value is returned
		/// unchanged.
		/// </summary>
		protected string GetCrossPlatformPath()
		{
			if( RuntimeInformation.IsOSPlatform( OSPlatform.Linux ) )
			{
				var path = Path.Value;
				if( path.Contains( '\\' ) )
					return path.Replace( '\\', System.IO.Path.DirectorySeparatorChar );
			}

			return Path.Value;
		}

		protected override void UpdateDynamicParameters()
		{
			SetFilePath();
		}

		/// <summary>
		/// Rebuilds Path as the parent folder's path plus Name, preferring NewParent over Parent so
		/// a pending move already yields the target path. With no folder, or one with an empty
		/// path, Path is just Name; nothing happens when Name is empty.
		/// </summary>
		internal void SetFilePath( bool force = false )
		{
			if( !String.IsNullOrEmpty( Name ) )
			{
				string newPath;

				if( ( NewParent ?? Parent ) is FolderObject folder && !String.IsNullOrEmpty( folder.Path ) )
					newPath = System.IO.Path.Combine( folder.Path, Name );
				else
					newPath = Name;

				// Normalizes to backslashes so the stored form matches on every OS; on Linux
				// Path.Combine("Docs\A", "x.txt") gives "Docs\A/x.txt", which becomes
				// "Docs\A\x.txt".
				newPath = newPath.Replace( "/", "\\" );

				// The flag selects UpdateValue over the Value setter, the same call OnBeginChanges
				// uses to copy the parent's server.
				if( force )
					Path.UpdateValue( newPath );
				else
					Path.Value = newPath;
			}
		}

		internal void UpdateOldPath()
		{
			_oldPath = GetSafeLocalPath();
		}

		/// <summary>
		/// True only once a path was captured and the current LocalPath differs from it ignoring
		/// case, so "C:\W\a.txt" against "c:\w\A.TXT" counts as unchanged.
		/// </summary>
		internal bool PathChanged => _oldPath != null && String.Compare( LocalPath, _oldPath, true ) != 0;

		/// <summary>
		/// Saving without a file server is rejected. For new objects, objects made from a prototype
		/// and objects saved within a set, the server parameter is flagged as modified before the
		/// base save runs.
		/// </summary>
		protected override bool OnSaving()
		{
			if( Server.IsEmpty )
				throw new InvalidOperationException( Resources.Strings.Messages.UnknownObjectFileStorageError );

			if( IsAdded || Prototype != null || SaveSet != null )
			{
				Server.SetModified( true );
			}

			return base.OnSaving();
		}

		/// <summary>
		/// Throws InvalidOperationException, in this order, for a blank name, characters the
		/// platform disallows in file names, a folder name ending in a dot, or a leading or
		/// trailing space. Only the first failing rule is reported, and each bad character is
		/// listed once because Intersect drops duplicates.
		/// </summary>
		public static void ValidateName( string name, bool isFolder = false )
		{
			if( String.IsNullOrWhiteSpace( name ) )
				throw new InvalidOperationException( Resources.Strings.Messages.NameIsNotSpecified );

			var incorrectChars = name.Intersect( System.IO.Path.GetInvalidFileNameChars() ).ToArray();

			if( incorrectChars.Length > 0 )
			{
				throw new InvalidOperationException( String.Format( Resources.Strings.Messages.IncorrectSymbolInTheName, String.Join( "', '", incorrectChars ) ) );
			}

			if( isFolder && name.EndsWith( '.' ) )
				throw new InvalidOperationException( Resources.Strings.Messages.DotInTheEndOfFolderName );

			if( name.StartsWith( ' ' ) || name.EndsWith( ' ' ) )
				throw new InvalidOperationException( Resources.Strings.Messages.NameContainsSpaceOnStartOrEndError );
		}

		// Реакция на завершение операции перевода объекта в состояние Checked In
		internal override bool RaiseCheckingIn( DesktopOperationInfo operation )
		{
			// Only objects checked out for edit are handled; the operation must carry a
			// move-to-storage context or InvalidOperationException is thrown. If this object's Id
			// is listed there as having changed storage while checked out, it is moved to its
			// current server's storage before the base check-in.
			if( LockState == ReferenceObjectLockState.CheckedOutForEdit )
			{
				// Поиск контекста
				if( operation.FindContext( DesktopOperationInfoContextType.MoveFileReferenceObjectToStorage ) is not MoveFileReferenceObjectToStorageContext context )
					throw new InvalidOperationException( Resources.Strings.Messages.OperationContextNotFound );

				// Проверяем, не был ли перемещён файл до помещения объекта в хранилище
				if( context.CheckedOutObjectsWithChangedStorage.Contains( Id ) )
					MoveToFileStorageHelper.Move( this, Server.Value, true );
			}

			return base.RaiseCheckingIn( operation );
		}

		protected override void OnSave( bool isAdded )
		{
			// Dropping the captured path after a save keeps PathChanged false until the next edit
			// begins.
			_oldPath = null;
			base.OnSave( isAdded );
		}

		protected override void OnBeginChanges( bool isAdded )
		{
			// A newly added object inherits its server from its parent folder when one exists.
			if( isAdded )
			{
				var parent = Parent;

				if( parent != null )
					Server.UpdateValue( parent.Server.Value );
			}

			// Captured before any edit so PathChanged can later tell whether a rename or move
			// changed the local path.
			_oldPath = GetSafeLocalPath();

			base.OnBeginChanges( isAdded );
		}

		protected override void OnCancelChanges( bool isAdded, ReferenceObject prototype )
		{
			_oldPath = null;

			base.OnCancelChanges( isAdded, prototype );
		}

		protected override bool OnCheckingOutVersion( int version )
		{
			throw new NotSupportedException();
		}

		protected override bool OnUndoingCheckOut()
		{
			// The undo path is captured with GetSafePath rather than GetSafeLocalPath;
			// OnUndoCheckOut clears it again afterwards.
			_oldPath = GetSafePath();

			return base.OnUndoingCheckOut();
		}

		protected override void OnUndoCheckOut()
		{
			_oldPath = null;

			base.OnUndoCheckOut();
		}

		/// <summary>
		/// Загрузить файл с сервера во внутреннюю папку рабочего каталога.
		/// </summary>
		public void GetHeadRevision()
		{
			GetHeadRevision( true );
		}

		/// <summary>
		/// Загрузить файл с сервера, во внутреннюю папку рабочего каталога.
		/// </summary>
		/// <param name="loadLinkedFiles">если true, то для файлов открывающихся в специальных прилжениях, загружает также файлы, на которые распространяется зависимость.</param>
		public void GetHeadRevision( bool loadLinkedFiles )
		{
			// Hands the implementation an empty set of already loaded file ids for this top-level
			// call.
			GetHeadRevision( loadLinkedFiles, new HashSet<Guid>() );
		}

		/// <summary>
		/// Загрузить файл с сервера, во внутреннюю папку рабочего каталога.
		/// </summary>
		/// <param name="token">Токен отмены.</param>
		public async ValueTask GetHeadRevisionAsync( CancellationToken token = default )
		{
			await GetHeadRevisionAsync( true, token );
		}

		/// <summary>
		/// Загрузить файл с сервера, во внутреннюю папку рабочего каталога.
		/// </summary>
		/// <param name="loadLinkedFiles">Если true, то для файлов открывающихся в специальных приложениях, загружает также файлы, на которые распространяется зависимость.</param>
		/// <param name="token">Токен отмены.</param>
		public async ValueTask GetHeadRevisionAsync( bool loadLinkedFiles, CancellationToken token = default )
		{
			// Async counterpart, likewise starting with an empty set of already loaded ids.
			await GetHeadRevisionAsync( loadLinkedFiles, new HashSet<Guid>(), token );
		}


		/// <summary>
		/// The two safe path getters feed _oldPath; the internal download overloads share the set
		/// of loaded ids.
		/// </summary>
		internal abstract string GetSafeLocalPath();
		internal abstract string GetSafePath();
		internal abstract void GetHeadRevision( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null );

		/// <summary>
		/// Загрузить файл с сервера, во внутреннюю папку рабочего каталога.
		/// </summary>
		/// <param name="loadLinkedFiles">Если true, то для файлов открывающихся в специальных приложениях, загружает также файлы, на которые распространяется зависимость.</param>
		/// <param name="loadedFiles">Коллекция Guid объектов являющихся файлами, которые уже загружены в папку.</param>
		/// <param name="token">Токен отмены.</param>
		internal abstract ValueTask GetHeadRevisionAsync( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null, CancellationToken token = default );

		/// <summary>
		/// Выгрузка последней версии файла с сервера в файл в папке destinationPath.
		/// </summary>
		/// <param name="destinationPath">Полный путь к конечному файлу.</param>
		/// <returns>Путь к файлу.</returns>
		public abstract string GetHeadRevision( string destinationPath );

		/// <summary>
		/// Выгрузка последней версии файла с сервера в файл в папке destinationPath.
		/// </summary>
		/// <param name="destinationPath">Полный путь к конечному файлу.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Путь к файлу.</returns>
		public abstract ValueTask<string> GetHeadRevisionAsync( string destinationPath, CancellationToken token = default );

		public virtual bool DeleteFromWorkingFolder()
		{
			throw new NotSupportedException();
		}

		public virtual void Export( string destinationPath, bool clearReadOnly )
		{
			throw new NotSupportedException();
		}

		protected override string ToStringBase()
		{
			return Name.Value;
		}

		public override Boolean CanCopy( ParameterGroup relation )
		{
			// Copying is allowed only for prototype objects, and never along the Document or
			// NomenclatureObjects relations.
			return IsPrototype && relation.Guid != FileObject.RelationKeys.Document && relation.Guid != FileObject.RelationKeys.NomenclatureObjects;
		}

		#endregion Методы

		/// <summary>
		/// Installs the nested Parameters collection, whose specialized parameter types the
		/// property casts above depend on.
		/// </summary>
		protected override ReferenceObjectParameters CreateParameters()
		{
			return new Parameters( this );
		}
	}
}
