/*
 * Builds a physical structure for one product and exports it to a folder. SetProduct links the
 * product and fills the name, date and product structure id from it. Export later writes the first
 * child's XML tree to a file named after the structure. It then adds that file, and every file
 * linked to any nested structure element, to the linked export folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.References.PhysicalStructure
{
	using FolderObject = SelroLia.DOCs.Model.References.Files.FolderObject;
	using ReferenceObject = SelroLia.DOCs.Model.References.ReferenceObject;
	using Strings = SelroLia.DOCs.Resources.Strings;

	public class PhysicalStructureObject : PhysicalStructureReferenceObject
	{
		internal PhysicalStructureObject( PhysicalStructureReference reference )
			: base( reference )
		{
		}

		public StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }

		public DateTimeParameter Date { get { return (DateTimeParameter)this[FieldKeys.Date]; } }

		public Int32Parameter ProductStructureId { get { return (Int32Parameter)this[FieldKeys.ProductStructureId]; } }

		/// <summary>
		/// The product must not be null, because its fields are read right after the link is set.
		/// Name joins denotation, name and variant name with single spaces, and Date takes the
		/// local current time.
		/// </summary>
		public void SetProduct( NomenclatureObject product )
		{
			Product = product;
			ProductStructureId.Value = product.ProductStructureId;
			Name.Value = $"{product.Denotation} {product.Name} {product.VariantName}";
			Date.Value = DateTime.Now;
		}

		public void Export()
		{
			// The three checks run before anything is written. The structure needs at least one
			// child, and the export folder must be linked and empty.
			if( !Children.Any() )
				throw new InvalidOperationException( Strings.Messages.StructureNotContainsElements );

			if( PhysicalStructureFolder is not FolderObject folder )
				throw new InvalidOperationException( Strings.Messages.ExportFolderNotSet );

			if( folder.Children.GetCount() > 0 )
				throw new InvalidOperationException( Strings.Messages.ExportFolderAlreadyContainsFiles );

			var validFileName = GetValidFileName( Name.Value );

			var localPath = Path.Combine( folder.LocalPath, $"{validFileName}.xml" );
			// The file holds only the first child's element tree, preceded by a comment with the
			// class name, the structure name and the date in dd.MM.yyyy form.
			var xml = new XDocument( new XComment( $"{Class.Name} {Name.Value}, {Date.GetDateTime():dd.MM.yyyy}" ), ( (StructureElementObject)Children[ 0 ] ).GetXElement() );
			xml.Save( localPath );
			folder.Reference.AddFile( localPath, folder );

			// For each linked file, the head revision is requested before its LocalPath is added
			// to the folder.
			foreach( var structureElement in Children.RecursiveLoad().OfType<StructureElementObject>() )
				foreach( var file in structureElement.PhysicalStructureFiles.OfType<FileObject>() )
				{
					file.GetHeadRevision();
					folder.Reference.AddFile( file.LocalPath, folder );
				}
		}

		private static string GetValidFileName( string fileName )
		{
			// Null or blank names are returned unchanged. Otherwise each invalid file-name
			// character becomes an underscore, so "A/B" yields "A_B".
			if( string.IsNullOrWhiteSpace( fileName ) )
				return fileName;

			char[] invalidChars = Path.GetInvalidFileNameChars();

			foreach( char invalidChar in invalidChars )
				fileName = fileName.Replace( invalidChar, '_' );

			return fileName;
		}
	}
}
