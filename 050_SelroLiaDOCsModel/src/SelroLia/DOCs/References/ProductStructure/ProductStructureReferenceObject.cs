/*
 * Product structure object that ties a structure to its nomenclature object and its process links.
 * Two hooks keep server data in step. When an object created from a prototype begins changes, the
 * prototype's structure changes are copied to it. When a nomenclature object is linked, that
 * object's ProductStructureId is set to this structure's Id.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.ProductStructure
{
	public class ProductStructureReferenceObject : SpecialReferenceObject<ProductStructureReference>
	{
		public class RelationKeys
		{
			public static readonly Guid
				PSToTPLink = new Guid( "2391da47-2718-44b4-9c20-1965ee2b811b" ),
				PSToNomenclatureLink = new Guid( "afb309e0-5e33-48bf-a6ab-cdd425f59ec9" ); // Деталь ПС данной структуры
		}

		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "7130db94-9a22-49d2-9924-ea6657123bf4" );
		}

		protected override void OnBeginChanges( bool isAdded )
		{
			// Runs only for new objects that have a prototype. While Id is still 0, CreateSaveSet
			// is called before the Id is passed to the server copy.
			if( isAdded && Prototype is not null )
			{
				if( Id == 0 )
					CreateSaveSet();

				Reference.Connection.Server.CopyProductStructureChanges( Prototype.Id, Id, null );
			}
		}

		protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
		{
			// Reacts only to the nomenclature link and only to added objects. Removing a link
			// leaves the removed object's ProductStructureId as it was.
			if( link is not null && link.LinkGroup.Guid == RelationKeys.PSToNomenclatureLink )
			{
				if ( IsAdded && Id == 0 )
					CreateSaveSet();

				if ( addedObject is NomenclatureReferenceObject nomenclatureObject )
					nomenclatureObject.ProductStructureId = Id;
			}
		}

		internal ProductStructureReferenceObject( ProductStructureReference reference )
			: base( reference )
		{
		}

		#region Ссылочные объекты

		public new ProductStructureType Class { get { return (ProductStructureType)base.Class; } }

		public StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }

		public ReferenceObjectCollection Processes { get { return Links.ToMany[RelationKeys.PSToTPLink].Objects; } }

		public NomenclatureObject NomenclatureObject
		{
			// Returns null both when no object is linked and when the linked object is not a
			// NomenclatureObject.
			get
			{
				if( !TryGetObject( RelationKeys.PSToNomenclatureLink, out var obj ) )
					return null;

				return obj as NomenclatureObject;
			}
			set { SetLinkedObject( RelationKeys.PSToNomenclatureLink, value ); }
		}

		#endregion

		#region Дополнительные элементы взаимодействия вашего класса

		public ReferenceObject AddTP( ReferenceObject newLinkedObject )
		{
			return AddLinkedObject( RelationKeys.PSToTPLink, newLinkedObject );
		}

		public bool RemoveTP( ReferenceObject linkedObject )
		{
			return RemoveLinkedObject(RelationKeys.PSToTPLink, linkedObject );
		}

		#endregion
	}
}
