using System ;
using System.ComponentModel ;
using System.Collections.Generic ;
using System.Linq ;

using SelroLia.DOCs.Common ;
using SelroLia.DOCs.Data.Catalogs ;
using SelroLia.DOCs.RPC.Client ;

namespace SelroLia.DOCs.Model.References.Catalogs
{
	using Resources = SelroLia.DOCs.Resources;
	/// <summary>
	/// Пользовательская папка
	/// </summary>
	public class UserFolder : CatalogFolder
	{
		/// <summary>
		/// Создает новый экземпляр класса UserFolder
		/// </summary>
		/// <param name="catalog">Справочник</param>
		public UserFolder( Catalog catalog ) : base( catalog )
		{ }

		/// <summary>
		/// Создает новый экземпляр класса UserFolder
		/// </summary>
		/// <param name="parentFolder">Родительская папка</param>
		public UserFolder( CatalogFolder parentFolder ) : base( parentFolder )
		{
			if ( parentFolder is SearchFolder )
				throw new ArgumentException( Resources.Strings.Messages.CanNotCreateUserFolderInSearchFolderError, "parentFolder" ) ;
		}

		/// <summary>
		/// Создает новый экземпляр класса UserFolder
		/// </summary>
		/// <param name="catalog">Справочник</param>
		/// <param name="source">Пользовательская папка</param>
		internal UserFolder( Catalog catalog, SelroLia.DOCs.Data.Catalogs.CatalogFolder source ) : base( catalog, source )
		{ }

		/// <summary>
		/// Возвращает данную папку как пользовательскую
		/// </summary>
		[Browsable( false )]
		public override UserFolder AsUserFolder => this ;

		/// <summary>
		/// Добавляет объект справочника в папку справочника
		/// </summary>
		/// <param name="referenceObject">Объект справочника</param>
		/// <returns><b>true</b> если объект добавлен в папку, иначе <b>false</b></returns>
		public bool Add( ReferenceObject referenceObject )
		{
			// True only if the object passed the filter and the server confirmed it. A null, new
			// or deleted object gives false.
			return Add( new[] { referenceObject } ).Contains( referenceObject ) ;
		}

		/// <summary>
		/// Добавляет объекты справочника в папку справочника
		/// </summary>
		/// <param name="objects">Объекты справочника</param>
		/// <returns>Список добавленных объектов</returns>
		public List<ReferenceObject> Add( IEnumerable<ReferenceObject> objects )
		{
			if ( objects == null )
				throw new ArgumentNullException( nameof( objects ) ) ;

			// Nulls, unsaved or deleted objects and objects of another reference (matched by Id)
			// are dropped. Distinct sends each object once.
			var addedObjects = objects.Where( obj =>
									obj is { IsAdded: false, IsDeleted: false } &&
									obj.Reference.Id == Catalog.Manager.Reference.Id ).Distinct().ToList() ;

			if ( addedObjects.Count > 0 )
			{
				// The server returns the ids it actually added. A null or empty answer means
				// nothing was added, so an empty list is returned.
				var realOjbectsIds = ChangeObjects( addedObjects, null ) ;

				if ( realOjbectsIds.IsNullOrEmpty() )
					addedObjects.Clear() ;
				else
				{
					// Example: three objects are sent and the server returns two ids, so two
					// objects are returned.
					addedObjects = addedObjects.Where( x => realOjbectsIds.Contains( x.Id ) ).ToList() ;

					// A NotLoaded list is left untouched. Only a list already in use gets the new
					// objects.
					if ( Objects.State != LoadState.NotLoaded )
					{
						Objects.Load() ;

						// An object held by another reference instance with the same Id is copied
						// into the manager's reference before it is added.
						foreach ( var addedObject in addedObjects )
							if ( !Objects.Contains( addedObject ) )
								Objects._loader.AddObject( addedObject.Reference == Catalog.Manager.Reference ? addedObject : addedObject.CopyTo( Catalog.Manager.Reference, false ) ) ;
					}
				}
			}

			return addedObjects ;
		}

		/// <summary>
		/// Удаляет объект справочника из папки справочника
		/// Не удаляет объект из базы данных
		/// </summary>
		/// <param name="referenceObject">Объект справочника</param>
		/// <returns><b>true</b> если объект удален из папки, иначе <b>false</b></returns>
		public bool Remove( ReferenceObject referenceObject )
		{
			return Remove( new[] { referenceObject } ).Contains( referenceObject ) ;
		}

		/// <summary>
		/// Удаляет объекты справочника из папки справочника
		/// Не удаляет объекты из базы данных
		/// </summary>
		/// <param name="objects">Объекты справочника</param>
		/// <returns>Список удаленных объектов</returns>
		public List<ReferenceObject> Remove( IEnumerable<ReferenceObject> objects )
		{
			// There is no Distinct here, so duplicates stay in the result.
			var removedObjects = objects.Where( obj =>
									obj is { IsAdded: false, IsDeleted: false } &&
									obj.Reference.Id == Catalog.Manager.Reference.Id ).ToList() ;

			if ( removedObjects.Count > 0 )
			{
				// The returned ids are not used. Every object that passed the filter is returned
				// and dropped from a loaded list.
				ChangeObjects( null, removedObjects ) ;

				if ( Objects.State != LoadState.NotLoaded )
					foreach ( var removedObject in removedObjects )
						Objects._loader.RemoveObject( removedObject ) ;
			}

			return removedObjects ;
		}

		private List<int> ChangeObjects( IEnumerable<ReferenceObject> addObjects, IEnumerable<ReferenceObject> deleteObjects )
		{
			// An unsaved folder throws first, and rights are checked before any server call.
			if ( IsAdded )
				throw new InvalidOperationException( string.Format( Resources.Strings.Messages.FolderCompositionCanNotBeChangedBeforeSaving, Name ) ) ;

			if ( !Catalog.ChangingFolderObjectsAllowed() )
				throw new InvalidOperationException( string.Format( Resources.Strings.Messages.NoRightsForCatalogFoldersChange, Catalog.Name ) ) ;

			// A null list means no change of that kind. Add passes null for deletions and Remove
			// passes null for additions.
			return Catalog.Manager.ReferenceInfo.Connection.Server.ChangeCatalogFolderObjects(
											Id,
											addObjects != null ? addObjects.Select( obj => obj.Id ).ToList() : null,
											deleteObjects != null ? deleteObjects.Select( obj => obj.Id ).ToList() : null,
											(ClientCallContext)null ) ;
		}

		internal override SelroLia.DOCs.Data.Catalogs.CatalogFolder ToServerFolder()
		{
			var serverFolder = base.ToServerFolder() ;
			serverFolder.Type = CatalogFolderType.User ;

			return serverFolder ;
		}

		internal override SelroLia.DOCs.Model.Search.Filter CreateSearchFilter()
		{
			return null ;
		}
	}
}
