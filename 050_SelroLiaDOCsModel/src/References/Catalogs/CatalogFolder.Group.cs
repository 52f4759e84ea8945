using System.ComponentModel ;

using SelroLia.DOCs.Data.Catalogs ;

namespace SelroLia.DOCs.Model.References.Catalogs
{
	/// <summary>
	/// Группа
	/// </summary>
	public class FolderGroup : CatalogFolder
	{
		/// <summary>
		/// Создает новый экземпляр класса FolderGroup
		/// </summary>
		/// <param name="catalog">Справочник</param>
		public FolderGroup( Catalog catalog ) : base( catalog )
		{ }

		/// <summary>
		/// Создает новый экземпляр класса FolderGroup
		/// </summary>
		/// <param name="parentFolder">Родительская папка</param>
		public FolderGroup( CatalogFolder parentFolder ) : base( parentFolder )
		{ }

		/// <summary>
		/// Создает новый экземпляр класса FolderGroup
		/// </summary>
		/// <param name="catalog">Справочник</param>
		/// <param name="source">Группа</param>
		internal FolderGroup( Catalog catalog, SelroLia.DOCs.Data.Catalogs.CatalogFolder source ) : base( catalog, source )
		{ }

		/// <summary>
		/// Возвращает данную папку как группу
		/// </summary>
		[Browsable( false )]
		public override FolderGroup AsFolderGroup => this ;

		/// <summary>
		/// The base builds the server copy first and the kind is set afterwards, so the server
		/// always receives this folder as a Group, whatever the base filled in.
		/// </summary>
		internal override SelroLia.DOCs.Data.Catalogs.CatalogFolder ToServerFolder()
		{
			var serverFolder = base.ToServerFolder() ;
			serverFolder.Type = CatalogFolderType.Group ;

			return serverFolder ;
		}

		/// <summary>
		/// A group gives no search filter; callers always get null here.
		/// </summary>
		internal override SelroLia.DOCs.Model.Search.Filter CreateSearchFilter()
		{
			return null ;
		}
	}
}
