/*
 * Holds the parameter and link identifiers shared by objects of the physical structure reference
 * and exposes those links as properties. Derived types read their parameters through FieldKeys,
 * while the files, folder and product links go through RelationKeys.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.PhysicalStructure
{
    using ReferenceObject = SelroLia.DOCs.Model.References.ReferenceObject;

	public class PhysicalStructureReferenceObject : SpecialReferenceObject<PhysicalStructureReference>
	{
		/// <summary>
		/// Guids used as indexer keys to reach this reference's parameters.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid
				Name = new Guid( "b888074b-48af-4ca9-a6cd-a0d1751bfc20" ),
				Date = new Guid( "4404c160-bf82-403f-af51-b0ef856c0a20" ),
				ProductStructureId = new Guid( "17adc96c-3c6c-421f-bf80-ee1a4eff2c55" ),
				Amount = new Guid( "c3d305ea-9230-448d-9692-ae30701b9a0f" ),
				Position = new Guid( "8a75eb6b-aaa8-4287-85cc-2b455215297f" ),
				BOMSection = new Guid( "ed77eceb-0e83-4333-8e29-e7da7a6cff88" ),
				VariationDescription = new Guid( "0d5bad73-e74e-44f5-b004-9245463ea9a5" ),
				Denotation = new Guid( "50772992-2000-42fd-8f30-b32c8dcd61a5" );
		}

		/// <summary>
		/// Guids of the links: the files link is to-many, while the folder and product links each
		/// hold a single object.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid
				PhysicalStructureFiles = new Guid( "59033c18-6c7c-4beb-a104-94eccad4eb81" ),
				PhysicalStructureFolder = new Guid( "417baeed-6e8f-4999-b545-56682efe18d1" ),
				Product = new Guid( "aa6f51e8-8d12-4e2d-a659-c3c8d20cc431" );
		}

        internal PhysicalStructureReferenceObject( PhysicalStructureReference reference )
			: base( reference )
		{
		}

		public new PhysicalStructureType Class { get { return (PhysicalStructureType)base.Class; } }

		#region Links

		/// <summary>
		/// Export reads this collection on each nested structure element and keeps only the
		/// FileObject entries.
		/// </summary>
		public ReferenceObjectCollection PhysicalStructureFiles { get { return Links.ToMany[RelationKeys.PhysicalStructureFiles].Objects; } }

		/// <summary>
		/// Export requires this link to hold a FolderObject and throws otherwise.
		/// </summary>
		public ReferenceObject PhysicalStructureFolder
		{
			get { return GetObject( RelationKeys.PhysicalStructureFolder ); }
			set { SetLinkedObject( RelationKeys.PhysicalStructureFolder, value ); }
		}

		public ReferenceObject Product
		{
			get { return GetObject( RelationKeys.Product ); }
			set { SetLinkedObject( RelationKeys.Product, value ); }
		}

		#endregion

		#region Additional members

		/// <summary>
		/// Both helpers change only the files link and return what the base link calls return.
		/// </summary>
		public ReferenceObject AddPhysicalStructureFiles( ReferenceObject newLinkedObject )
		{
			return AddLinkedObject( RelationKeys.PhysicalStructureFiles, newLinkedObject );
		}

		public bool RemovePhysicalStructureFiles( ReferenceObject linkedObject )
		{
			return RemoveLinkedObject( RelationKeys.PhysicalStructureFiles, linkedObject );
		}

		#endregion
	}
}
