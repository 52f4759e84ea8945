/*
 * Serves the structure variants reference and its base variant, which is the record with the fixed
 * BaseStructureVariantGuid. BaseStructureVariant and GetBaseStructureVariantAsync both scan all
 * records for that Guid and store the match in one shared field, so whichever runs first fills the
 * cache for the other. Records are created only for StructureVariantsType classes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.References.StructureVariants
{
	#nullable enable
	public class StructureVariantsReference : SpecialReference<StructureVariantsReferenceObject>
	{
		public static readonly Guid BaseStructureVariantGuid = new Guid(0x76982549, 0x351D, 0x49D7, 0x8A, 0x11, 0xDB, 0xB3, 0xA2, 0x9A, 0x67, 0x3B);

		private StructureVariantsReferenceObject? _baseStructureVariant;

		public StructureVariantsReferenceObject BaseStructureVariant
		{
			get
			{
				if (_baseStructureVariant is null)
					_baseStructureVariant = Objects.AsList.First(o => o.Guid == BaseStructureVariantGuid);

				return _baseStructureVariant;
			}
		}

		public async ValueTask<StructureVariantsReferenceObject> GetBaseStructureVariantAsync(CancellationToken cancellationToken)
		{
			if (_baseStructureVariant is null)
			{
				var structureVariants = await Objects.GetObjectsAsync(cancellationToken).ConfigureAwait(false);
				// The as cast gives null if the match is not a StructureVariantsReferenceObject;
				// the field then stays null, so the next call scans again.
				_baseStructureVariant = structureVariants.First(o => o.Guid == BaseStructureVariantGuid) as StructureVariantsReferenceObject;
			}

			return _baseStructureVariant;
		}

		public new class Factory : SpecialReferenceFactory<StructureVariantsReference, StructureVariantsTypes>
		{
			public override StructureVariantsReference CreateReference(ParameterGroup? masterGroup)
				=> new StructureVariantsReference(masterGroup);

			public override StructureVariantsTypes CreateClassTree(ParameterGroup? masterGroup)
				=> new StructureVariantsTypes(masterGroup);

			internal Factory()
			{
			}
		}

		/// <summary>
		/// Opens the reference directly from a connection, using the StructureVariants system
		/// group.
		/// </summary>
		public StructureVariantsReference(ServerConnection connection)
			: base(connection, SystemParameterGroups.StructureVariants)
		{
		}

		private StructureVariantsReference(ParameterGroup? masterGroup)
			: base(masterGroup)
		{
		}

		public new StructureVariantsTypes Classes => (StructureVariantsTypes) base.Classes;

		protected override StructureVariantsReferenceObject? CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Other class objects produce no record.
			if (!(classObject is StructureVariantsType structureVariantsType))
				return null;

			var temp = structureVariantsType.IsStructureVariant;
			return new StructureVariantsReferenceObject(this);
		}
	}
}
