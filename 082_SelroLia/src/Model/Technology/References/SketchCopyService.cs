/*
 * Copies an existing file into a renamed sketch for a technological process or operation, puts the
 * copy in a folder, checks it in and links it to the element as its sketch file. Each of the three
 * public entry points picks a source file: a template looked up by name in the file reference, a
 * given sketch, or the sketch of the operation's process. All three then go through
 * PinSketchCopyTo. GenerateSketchName builds the new file name from name, designation, id,
 * revision and extension, keeping it within 255 characters. The only state is the server
 * connection given to the constructor.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Сервис создания эскизов
	/// </summary>
	public class SketchCopyService
	{
		/// <summary>
		/// Used only to open the file reference when the template is looked up.
		/// </summary>
		private readonly ServerConnection _connection;

		/// <summary>
		/// Конструктор сервиса
		/// </summary>
		/// <param name="connection">Connection</param>
		public SketchCopyService( ServerConnection connection )
		{
			_connection = connection;
		}

		/// <summary> Создать пустой эскиз </summary>
		/// <param name="technologicalObject">Технологический объект, для которого создаеётся эскиз</param>
		public virtual void CreateEmptySketch( ReferenceObject technologicalObject )
		{
			var filesReference = new FileReference( _connection );

			// The filter matches the exact file name, so a renamed template is not found and the
			// call throws below.
			var sketchTemplateLibradryFilter = Filter.Parse( @"[Наименование] = '2D чертёж.grb'", filesReference.ParameterGroup );

			// If several files match, the first one returned is used.
			var sketchTemplateLibrary = ( ( Reference )filesReference ).Find( sketchTemplateLibradryFilter ).FirstOrDefault();

			if( sketchTemplateLibrary == null )
			{
				throw new InvalidOperationException( "Отсутствует шаблон с именем \"2D чертёж.grb\"" );
			}

			PinSketchCopyTo( sketchTemplateLibrary, technologicalObject as TechnologyElement );
		}

		/// <summary> Создать эскиз на основе существующего </summary>
		/// <param name="sketch">Файл-технологического эскиз</param>
		/// <param name="operation">Технологическая операция</param>
		public virtual void CreateSketchFromAnotherSketch( FileObject sketch, StructuredTechnologicalOperation operation )
		{
			PinSketchCopyTo( sketch, operation );
		}

		/// <summary> Создать эскиз на основе технологического процесса </summary>
		/// <param name="operation">Технологическая операция</param>
		public virtual void CreateSketchFromTechProcess( StructuredTechnologicalOperation operation )
		{
			// When the operation's process has no sketch, nothing is copied or linked and no error
			// is raised.
			var sketchFile = operation.Process.SketchFile;

			if( sketchFile == null )
				return;

			PinSketchCopyTo( sketchFile, operation );

		}

		/// <summary>
		/// Контроль правильности имени эскиза
		/// </summary>
		/// <param name="name">Имя эскиза</param>
		/// <param name="designation">Обозначение эскиза</param>
		/// <param name="id">Идентификатор эскиза</param>
		/// <param name="revision">Ревизия эскиза</param>
		/// <param name="fileNameExtension">Расширение имени файла эскиза</param>
		internal string GenerateSketchName( string name, string designation, int id, string revision, string fileNameExtension )
		{
			// One of the two is enough; only when both are null or empty is there no text to build
			// the name from.
			if( string.IsNullOrEmpty( name ) && string.IsNullOrEmpty( designation ) )
				throw new InvalidOperationException( "Не указаны наименование и обозначение операции или тех. процесса" );

			const int maxFileNameLength = 255;

			// Revision plus extension form the tail after the '^' separator and are never
			// shortened.
			var part = revision + fileNameExtension;
			string fileName;
			if( string.IsNullOrEmpty( name ) )
			{
				fileName = string.Format( "{0}_{1}", NormalizeString( designation ), id );
			}
			else if ( string.IsNullOrEmpty(designation))
			{
				fileName = string.Format( "{0}_{1}", NormalizeString( name ), id );
			}
			else
			{
				// With designation "АБ.01", name "Токарная" and id 42 this gives "АБ.01 -
				// Токарная_42".
				fileName = string.Format( "{0} - {1}_{2}", NormalizeString( designation ), NormalizeString( name ), id );
			}

			// The +1 accounts for the '^' separator. A 260-character name with tail "A.grb" gives
			// 260 + 5 + 1 - 255 = 11, so the name is cut to 249 and the result is exactly 255
			// long.
			var extraCharacterCount = fileName.Length + part.Length + 1 - maxFileNameLength;

			if( extraCharacterCount > 0 )
			{
				// Characters are removed from the end, so a long name can lose its _id suffix. If
				// the tail alone is longer than 254 characters, the length passed to Substring is
				// negative and it throws.
				fileName = fileName.Substring( 0, fileName.Length - extraCharacterCount );
			}

			return fileName + "^" + part;
		}

		/// <summary>
		/// Replaces only '\' and '/' with '#', so "A/B\C" becomes "A#B#C". Every caller has already
		/// checked the argument for null or empty.
		/// </summary>
		private string NormalizeString( string defaultString )
		{
			var result = new StringBuilder();

			foreach( var symbol in defaultString )
			{
				var newSymbol = symbol == '\\' || symbol == '/' ? '#' : symbol;
				result.Append( newSymbol );
			}

			return result.ToString();
		}

		private void PinSketchCopyTo( ReferenceObject sketch, TechnologyElement technologyElement )
		{
			// The source is typed as ReferenceObject, and its copy is treated as a file object.
			var sketchCopy = sketch.CreateCopy() as FileObject;

			FolderObject folderObject = null;
			// The head revision is requested before LocalPath is read for the extension.
			sketchCopy.GetHeadRevision();

			var extension = System.IO.Path.GetExtension( sketchCopy.LocalPath );

			// A process is named from its own name and denotation. An operation uses its own name
			// with its process's denotation.
			var technologicalProcess = technologyElement as StructuredTechnologicalProcess;

			if( technologicalProcess != null )
			{
				sketchCopy[ SystemFileReferenceFields.Name ].Value = GenerateSketchName( technologicalProcess.Name, technologicalProcess.Denotation, technologicalProcess.Id, technologicalProcess.SystemFields.RevisionName, extension );
				var fileLinkAdditionalSettings = new FileLinkAdditionalSettings( technologicalProcess.SketchFileLink.LinkGroup, technologicalProcess.Class );
				// Without link settings no default folder is chosen, and the fallback below
				// applies.
				if( fileLinkAdditionalSettings.Data != null )
					folderObject = fileLinkAdditionalSettings.Data.GetDefaultFolder( technologicalProcess.SketchFileLink, true );
			}
			else
			{
				var structuredTechnologicalOperation = technologyElement as StructuredTechnologicalOperation;
				if( structuredTechnologicalOperation != null )
				{
					sketchCopy[ SystemFileReferenceFields.Name ].Value =
						GenerateSketchName( structuredTechnologicalOperation.Name, structuredTechnologicalOperation.Process.Denotation,
							structuredTechnologicalOperation.Id, structuredTechnologicalOperation.SystemFields.RevisionName, extension );
					var fileLinkAdditionalSettings = new FileLinkAdditionalSettings( structuredTechnologicalOperation.SketchFileLink.LinkGroup, structuredTechnologicalOperation.Class );
					if( fileLinkAdditionalSettings.Data != null )
						folderObject = fileLinkAdditionalSettings.Data.GetDefaultFolder( structuredTechnologicalOperation.SketchFileLink, true );
				}
			}

			// Fallback: the copy goes into the same folder as the source file.
			if( folderObject == null )
				folderObject = sketch.Parent as FolderObject;

			sketchCopy.SetParent( folderObject );
			// Changes are ended and the copy checked in with an empty comment only while it is
			// still in edit state.
			if( sketchCopy.Changing )
			{
				sketchCopy.EndChanges();
				Desktop.CheckIn( sketchCopy, "", false );
			}

			// The same SketchFile link group is set for both processes and operations.
			technologyElement.Modify( t => t.SetLinkedObject( TechnologicalProcess.OneToOneGroups.SketchFile, sketchCopy ) );
		}
	}
}
