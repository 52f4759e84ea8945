using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Классификатор типов файлов
	/// </summary>
	public class FileTypes : SpecialClassTree<FileType>
	{
		internal FileTypes( ParameterGroup group )
			: base( group )
		{
		}

		/// <summary>
		/// Папка
		/// </summary>
		public FileType Folder
		{
			// Each of these looks the type up by its fixed key; null if it is not in the tree.
			get { return Find( Keys.Folder ); }
		}

		/// <summary>
		/// Файл. Базовый тип для типов файла.
		/// </summary>
		public FileType FileBase
		{
			get { return Find( Keys.File ); }
		}

		/// <summary>
		/// Файл T-FLEX CAD. Базовый тип для типов файла T-FLEX CAD.
		/// </summary>
		public FileType SelroLiaCADFileBase
		{
			get { return Find( Keys.SelroLiaCADFile ); }
		}

		/// <summary>
		/// Файл контейнера. Базовый тип для типов файлов контейнеров.
		/// </summary>
		public FileType FileContainer
		{
			get { return Find( Keys.FileContainer ); }
		}

		/// <summary>
		/// Fixed type identifiers; types are found by these keys, so changing a value breaks
		/// lookups of types stored under the old one.
		/// </summary>
		public static class Keys
		{
			public static readonly Guid Folder = new Guid( "5DC9C6C0-42E4-4D93-A36B-13641771C57C" );
			public static readonly Guid File = new Guid( "4731E1B6-B27E-4895-BE2F-B8140316BFC0" );
			public static readonly Guid SelroLiaCADFile = new Guid( "73C01001-41D6-454D-816F-311528E5115D" );
			public static readonly Guid GRBFile = new Guid( "E440761F-2D0F-465E-A2B7-641427901C9A" );
			public static readonly Guid FileContainer = new Guid( "b64fb0f4-9682-40e3-9e75-c4eaeb5e1c8c" );
		}

		/// <summary>
		/// Находит тип файла по его расширению.
		/// </summary>
		/// <param name="extension">Расширение файла</param>
		/// <returns>Тип файла или null</returns>
		public FileType GetFileTypeByExtension( string extension )
		{
			// A leading dot is dropped, so ".dwg", "..dwg" and "dwg" match alike; null becomes an
			// empty string.
			extension = extension == null ? string.Empty : extension.TrimStart( '.' );
			// Case-insensitive match on concrete file types only; a null extension counts as
			// empty, so a null argument finds a type with no extension. With duplicate extensions
			// the first type in enumeration order wins.
			return this.FirstOrDefault( c => c.IsFile && !c.IsAbstract && string.Compare( c.Extension ?? string.Empty, extension, true ) == 0 );
		}

		///<summary>
		/// Создает новый тип файла
		///</summary>
		///<constructors>
		/// <constructor v12.0.0="true">
		/// <param name="name">Наименование нового типа файла</param>
		/// <param name="comment">Комментарий к новому типу файла</param>
		/// <param name="extension">Расширение файлов</param>
		/// <returns>Новый тип файла</returns>
		///</constructor>
		///<constructor v12.0.0="true">
		/// <param name="name">Наименование нового типа файла</param>
		/// <param name="comment">Комментарий к новому типу файла</param>
		/// <param name="extension">Расширение файлов</param>
		/// <param name="customFilePreviewer">Идентификатор кастомного просмотрщика</param>
		/// <param name="defaultFilePreviewer">Идентификатор встроенного просмотрщика</param>
		/// <param name="customFilePreviewerType">Тип кастомного просмотрщика</param>
		/// <param name="defaultFilePreviewerType">Тип встроенного просмотрщика</param>
		/// <returns>Новый тип файла</returns>
		///</constructor>
		///</constructors>
		public FileType CreateFileType( string name, string comment, string extension )
		{
			// The new type is derived from the base File type with no custom or default previewer.
			return CreateFileType( name, comment, extension, FileBase, Guid.Empty, Guid.Empty );
		}

		/// <inheritdoc cref="CreateFileType(string,string,string)"/>
		public Task<FileType> CreateFileTypeAsync( string name, string comment, string extension, CancellationToken token = default )
		{
			// Same defaults as the sync overload: custom previewer type NotSet, default previewer
			// type ExternalProgram.
			return CreateFileTypeAsync( name, comment, extension, FileBase, Guid.Empty, Guid.Empty, FileType.FilePreviewerTypes.NotSet, FileType.FilePreviewerTypes.ExternalProgram, token );
		}

		///<summary>
		/// Создает новый тип файла
		///</summary>
		///<constructors>
		/// <constructor v12.0.0="true">
		/// <param name="name">Наименование нового типа файла</param>
		/// <param name="comment">Комментарий к новому типу файла</param>
		/// <param name="extension">Расширение файлов</param>
		/// <param name="baseType">Тип файлов родитель</param>
		/// <returns>Новый тип файла</returns>
		///</constructor>
		///<constructor v12.0.0="true">
		/// <param name="name">Наименование нового типа файла</param>
		/// <param name="comment">Комментарий к новому типу файла</param>
		/// <param name="extension">Расширение файлов</param>
		/// <param name="baseType">Тип файлов родитель</param>
		/// <param name="customFilePreviewer">Идентификатор кастомного просмотрщика</param>
		/// <param name="defaultFilePreviewer">Идентификатор встроенного просмотрщика</param>
		/// <param name="customFilePreviewerType">Тип кастомного просмотрщика</param>
		/// <param name="defaultFilePreviewerType">Тип встроенного просмотрщика</param>
		/// <returns>Новый тип файла</returns>
		///</constructor>
		///</constructors>
		public FileType CreateFileType( string name, string comment, string extension, FileType baseType )
		{
			return CreateFileType( name, comment, extension, baseType, Guid.Empty, Guid.Empty );
		}

		/// <inheritdoc cref="CreateFileType(string,string,string,FileType)"/>
		public Task<FileType> CreateFileTypeAsync( string name, string comment, string extension, FileType baseType, CancellationToken token = default )
		{
			return CreateFileTypeAsync( name, comment, extension, baseType, Guid.Empty, Guid.Empty, FileType.FilePreviewerTypes.NotSet, FileType.FilePreviewerTypes.ExternalProgram, token );
		}

		/// <inheritdoc cref="CreateFileType(string,string,string,FileType)"/>
		public FileType CreateFileType( string name, string comment, string extension, FileType baseType, Guid customFilePreviewer, Guid defaultFilePreviewer, FileType.FilePreviewerTypes customFilePreviewerType = FileType.FilePreviewerTypes.NotSet, FileType.FilePreviewerTypes defaultFilePreviewerType = FileType.FilePreviewerTypes.ExternalProgram )
		{
			if ( baseType == null )
				throw new ArgumentNullException( "baseType" );

			// Folder types are rejected as parents since they lack the file attributes set below.
			if ( !baseType.IsFile )
				throw new ArgumentException( string.Format( Strings.Messages.BadBaseFileTypeError, FileBase ), "baseType" );

			ClassObjectBuilder builder = new ClassObjectBuilder( this, baseType, false )
			{
				Name = name,
				Comment = comment,
			};
			// These keys exist only because baseType is a file type, checked above.
			builder.Attributes["Extension"].Value = extension;
			builder.Attributes["DefaultFilePreviewer"].Value = defaultFilePreviewer;
			builder.Attributes["DefaultFilePreviewerType"].Value = defaultFilePreviewerType;
			// The new class object is created on save, so builder.Class is read only after it.
			builder.Save();

			var classObj = (FileType)builder.Class;
			// The custom previewer is set on the created type after it is saved, not as part of
			// the builder save.
			classObj.CustomFilePreviewerGuid = customFilePreviewer;
			classObj.CustomFilePreviewerType = customFilePreviewerType;
			return classObj;
		}

		/// <inheritdoc cref="CreateFileType(string,string,string,FileType,Guid,Guid,FileType.FilePreviewerTypes,FileType.FilePreviewerTypes)"/>
		public async Task<FileType> CreateFileTypeAsync( string name, string comment, string extension, FileType baseType, Guid customFilePreviewer, Guid defaultFilePreviewer, FileType.FilePreviewerTypes customFilePreviewerType = FileType.FilePreviewerTypes.NotSet, FileType.FilePreviewerTypes defaultFilePreviewerType = FileType.FilePreviewerTypes.ExternalProgram, CancellationToken token = default )
		{
			if ( baseType == null )
				throw new ArgumentNullException( nameof( baseType ) );

			if ( !baseType.IsFile )
				throw new ArgumentException( string.Format( Strings.Messages.BadBaseFileTypeError, FileBase ), nameof( baseType ) );

			var builder = new ClassObjectBuilder( this, baseType, false )
			{
				Name = name,
				Comment = comment,
			};
			builder.Attributes["Extension"].Value = extension;
			builder.Attributes["DefaultFilePreviewer"].Value = defaultFilePreviewer;
			builder.Attributes["DefaultFilePreviewerType"].Value = defaultFilePreviewerType;
			// The custom previewer is assigned only after the save completes; cancellation leaves
			// it unset.
			await builder.SaveAsync( token ).ConfigureAwait( false );

			var classObj = (FileType)builder.Class;
			classObj.CustomFilePreviewerGuid = customFilePreviewer;
			classObj.CustomFilePreviewerType = customFilePreviewerType;
			return classObj;
		}

		///<summary>
		/// Изменяет тип файла
		///</summary>
		///<constructors>
		/// <constructor v12.0.0="true">
		/// <param name="type">Изменяемый тип файла</param>
		/// <param name="name">Новое наименование типа файла</param>
		/// <param name="comment">Новый комментарий типа файла</param>
		/// <param name="extension">Новое расширение файлов</param>
		/// </constructor>
		///<constructor v12.0.0="true">
		/// <param name="type">Изменяемый тип файла</param>
		/// <param name="name">Новое наименование типа файла</param>
		/// <param name="comment">Новый комментарий типа файла</param>
		/// <param name="extension">Новое расширение файлов</param>
		/// <param name="customFilePreviewer">Идентификатор кастомного просмотрщика</param>
		/// <param name="defaultFilePreviewer">Идентификатор встроенного просмотрщика</param>
		/// <param name="customFilePreviewerType">Тип кастомного просмотрщика</param>
		/// <param name="defaultFilePreviewerType">Тип встроенного просмотрщика</param>
		/// </constructor>
		///</constructors>
		public void ModifyFileType( FileType type, string name, string comment, string extension, Guid customFilePreviewer, Guid defaultFilePreviewer, FileType.FilePreviewerTypes customFilePreviewerType = FileType.FilePreviewerTypes.NotSet, FileType.FilePreviewerTypes defaultFilePreviewerType = FileType.FilePreviewerTypes.ExternalProgram )
		{
			if ( type == null )
				throw new ArgumentNullException( nameof(type) );

			// Name, comment and extension are all overwritten; passing null clears them.
			var builder = GetClassObjectBuilderForModify( type, name, comment, extension );
			builder.Attributes["DefaultFilePreviewer"].Value = defaultFilePreviewer;
			builder.Attributes["DefaultFilePreviewerType"].Value = defaultFilePreviewerType;

			// Unlike creation, the custom previewer is set on the existing type before the save.
			var classObj = (FileType)builder.Class;
			classObj.CustomFilePreviewerGuid = customFilePreviewer;
			classObj.CustomFilePreviewerType = customFilePreviewerType;
			builder.Save();
		}

		/// <inheritdoc cref="ModifyFileType(FileType,string,string,string,Guid,Guid,FileType.FilePreviewerTypes,FileType.FilePreviewerTypes)"/>
		public Task ModifyFileTypeAsync( FileType type, string name, string comment, string extension, Guid customFilePreviewer, Guid defaultFilePreviewer, FileType.FilePreviewerTypes customFilePreviewerType = FileType.FilePreviewerTypes.NotSet, FileType.FilePreviewerTypes defaultFilePreviewerType = FileType.FilePreviewerTypes.ExternalProgram, CancellationToken token = default )
		{
			if ( type == null )
				throw new ArgumentNullException( nameof(type) );

			var builder = GetClassObjectBuilderForModify( type, name, comment, extension );
			builder.Attributes["DefaultFilePreviewer"].Value = defaultFilePreviewer;
			builder.Attributes["DefaultFilePreviewerType"].Value = defaultFilePreviewerType;

			var classObj = (FileType)builder.Class;
			classObj.CustomFilePreviewerGuid = customFilePreviewer;
			classObj.CustomFilePreviewerType = customFilePreviewerType;
			// The custom previewer fields are already set on the type when this returns, whether
			// or not the save later succeeds.
			return builder.SaveAsync( token );
		}

		///<summary>
		/// Изменяет тип файла
		///</summary>
		///<constructors>
		/// <constructor v12.0.0="true">
		/// <param name="type">Изменяемый тип файла</param>
		/// <param name="name">Новое наименование типа файла</param>
		/// <param name="comment">Новый комментарий типа файла</param>
		/// <param name="extension">Новое расширение файлов</param>
		/// </constructor>
		///</constructors>
		public void ModifyFileType( FileType type, string name, string comment, string extension )
		{
			if ( type == null )
				throw new ArgumentNullException( nameof(type) );

			// This overload changes only name, comment and extension; previewer settings stay as
			// they are.
			GetClassObjectBuilderForModify( type, name, comment, extension ).Save();
		}

		/// <inheritdoc cref="ModifyFileType(FileType,string,string,string)"/>
		public Task ModifyFileTypeAsync( FileType type, string name, string comment, string extension, CancellationToken token = default )
		{
			if ( type == null )
				throw new ArgumentNullException( nameof(type) );

			return GetClassObjectBuilderForModify( type, name, comment, extension ).SaveAsync( token );
		}

		private static ClassObjectBuilder GetClassObjectBuilderForModify( FileType type, string name, string comment, string extension )
		{
			// The builder works on the existing type, unlike creation, which passes the tree and a
			// base type.
			ClassObjectBuilder builder = new ClassObjectBuilder( type, false )
			{
				Name = name,
				Comment = comment,
			};
			builder.Attributes["Extension"].Value = extension;

			return builder;
		}

		///<summary>
		/// Удаляет тип файла
		///</summary>
		///<constructors>
		/// <constructor v12.0.0="true">
		/// <param name="type">Тип, который необходимо удалить</param>
		/// </constructor>
		///</constructors>
		public void DeleteFileType( FileType type )
		{
			if( type == null )
				throw new ArgumentNullException( nameof(type) );

			// The custom previewer is cleared before deletion, and stays cleared if the delete
			// throws.
			type.CustomFilePreviewerGuid = Guid.Empty;
			ClassObjectBuilder.Delete( type, false );
		}

		/// <inheritdoc cref="DeleteFileType(FileType)"/>
		public Task DeleteFileTypeAsync( FileType type, CancellationToken token = default )
		{
			if ( type == null )
				throw new ArgumentNullException( nameof(type) );

			// Cleared synchronously before the delete task starts.
			type.CustomFilePreviewerGuid = Guid.Empty;
			return ClassObjectBuilder.DeleteAsync( type, false, token );
		}

		/// <summary>
		/// Every class object in this tree is a FileType, whatever its identifier.
		/// </summary>
		protected override FileType CreateClassObject( Guid classGuid )
		{
			return new FileType( this );
		}

		protected override ClassObjectAttributes CreateAttributes( FileType classObject )
		{
			return new FileTypeAttributes( classObject );
		}

		protected override ClassObjectAttributes CreateAttributes( ClassObjectBuilder builder )
		{
			return new FileTypeAttributes( builder );
		}
	}
}
