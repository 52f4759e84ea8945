/*
 * Represents one structure variant record with its Name field and blocks deletion of the base
 * variant.
 */
using System;


using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.StructureVariants
{
	public class StructureVariantsReferenceObject : SpecialReferenceObject<StructureVariantsReference>
	{
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid(0x29A8783D, 0x0BC4, 0x41A5, 0xA4, 0xDA, 0x72, 0x23, 0x5C, 0x1B, 0x85, 0x29);
		}

		/// <summary>
		/// Compares the record's system Guid with the reference's fixed base Guid.
		/// </summary>
		public Boolean IsBaseStructureVariant => SystemFields.Guid == StructureVariantsReference.BaseStructureVariantGuid;

		/// <summary>
		/// For the base variant, deletion throws InvalidOperationException with a resource message;
		/// any other record gets the base class answer.
		/// </summary>
		protected override Boolean OnDeleting()
		{
			if (IsBaseStructureVariant)
				throw new InvalidOperationException(Strings.Messages.CanNotDeleteBaseStructureType);

			return base.OnDeleting();
		}

		public new StructureVariantsType Class => (StructureVariantsType) base.Class;

		public StringParameter Name => (StringParameter) this[FieldKeys.Name];

		internal StructureVariantsReferenceObject(StructureVariantsReference reference)
			: base(reference)
		{
		}
	}
}
