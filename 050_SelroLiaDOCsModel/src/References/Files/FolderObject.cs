using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Папка справочника файлов. Путь папки в справочнике - путь её подпапки в рабочей папке.
	/// </summary>
	public class FolderObject : FileReferenceObject
	{
		internal FolderObject( FileReference reference ) : base( reference )
		{
		}

		public override bool IsFolder => true;

		/// <summary>
		/// Creates a folder under the parent given (the reference's root when null) and saves it.
		/// </summary>
		internal static FolderObject Create( FileReference reference, FolderObject parent, string comment, string name )
		{
			ValidateName( name, true );

			var folder = (FolderObject)reference.CreateReferenceObject( parent, reference.Classes.Folder );
			folder.Name.Value = name;
			folder.Comment.Value = comment;
			folder.EndChanges();

			return folder;
		}

		/// <summary>
		/// Создаёт вложенную папку.
		/// </summary>
		/// <param name="comment">Комментарий.</param>
		/// <param name="name">Имя папки.</param>
		/// <returns>Сохранённая папка, не помещённая в хранилище.</returns>
		public FolderObject CreateFolder( string comment, string name )
		{
			return Create( Reference, this, comment, name );
		}

		/// <summary>
		/// Создаёт в папке файл с содержимым локального файла.
		/// </summary>
		/// <param name="localPath">Путь к локальному файлу.</param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="name">Имя файла.</param>
		/// <param name="type">Тип файла.</param>
		/// <returns>Сохранённый файл, не помещённый в хранилище.</returns>
		public FileObject CreateFile( string localPath, string comment, string name, FileType type )
		{
			ValidateName( name, false );

			var file = (FileObject)Reference.CreateReferenceObject( this, type );
			file.Name.Value = name;
			file.Comment.Value = comment;
			file.SetFilePath();

			string path = file.GetSafeLocalPath();
			Directory.CreateDirectory( System.IO.Path.GetDirectoryName( path ) );
			File.Copy( localPath, path, true );
			new FileInfo( path ).IsReadOnly = false;

			file.EndChanges();

			return file;
		}

		/// <summary>
		/// Создаёт в папке контейнер файлов с содержимым локальной папки.
		/// </summary>
		/// <param name="localPath">Путь к локальной папке.</param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="name">Имя контейнера.</param>
		/// <returns>Сохранённый контейнер, не помещённый в хранилище.</returns>
		public FileReferenceObject CreateFileContainer( string localPath, string comment, string name )
		{
			ValidateName( name, true );

			var container = (FileContainerObject)Reference.CreateReferenceObject( this, Reference.Classes.FileContainer );
			container.Name.Value = name;
			container.Comment.Value = comment;
			container.SetFilePath();

			string path = container.GetSafeLocalPath();
			foreach( string sourcePath in Directory.EnumerateFiles( localPath, "*", SearchOption.AllDirectories ) )
			{
				string destinationPath = System.IO.Path.Combine( path, sourcePath.Substring( localPath.Length ).TrimStart( '\\', '/' ) );
				Directory.CreateDirectory( System.IO.Path.GetDirectoryName( destinationPath ) );
				File.Copy( sourcePath, destinationPath, true );
				new FileInfo( destinationPath ).IsReadOnly = false;
			}

			container.EndChanges();

			return container;
		}

		internal override string GetSafeLocalPath() => LocalPath;

		internal override string GetSafePath() => GetCrossPlatformPath();

		/// <summary>
		/// A folder's head revision is that of its content.
		/// </summary>
		internal override void GetHeadRevision( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null )
		{
			foreach( var child in Children.OfType<FileReferenceObject>().ToList() )
				child.GetHeadRevision( loadLinkedFiles, loadedFiles );
		}

		internal override async ValueTask GetHeadRevisionAsync( bool loadLinkedFiles, HashSet<Guid> loadedFiles = null, CancellationToken token = default )
		{
			foreach( var child in Children.OfType<FileReferenceObject>().ToList() )
				await child.GetHeadRevisionAsync( loadLinkedFiles, loadedFiles, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Выгружает последние версии содержимого папки в папку destinationPath.
		/// </summary>
		public override string GetHeadRevision( string destinationPath )
		{
			Directory.CreateDirectory( destinationPath );

			foreach( var child in Children.OfType<FileReferenceObject>().ToList() )
				child.GetHeadRevision( System.IO.Path.Combine( destinationPath, child.Name.Value ) );

			return destinationPath;
		}

		public override async ValueTask<string> GetHeadRevisionAsync( string destinationPath, CancellationToken token = default )
		{
			Directory.CreateDirectory( destinationPath );

			foreach( var child in Children.OfType<FileReferenceObject>().ToList() )
				await child.GetHeadRevisionAsync( System.IO.Path.Combine( destinationPath, child.Name.Value ), token ).ConfigureAwait( false );

			return destinationPath;
		}

		protected override void ValidateSaving()
		{
			base.ValidateSaving();

			ValidateName( Name, true );
		}
	}
}
