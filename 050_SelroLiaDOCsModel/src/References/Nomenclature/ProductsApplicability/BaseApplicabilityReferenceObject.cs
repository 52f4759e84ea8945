/*
 * Enforces on save that a base applicability object holds only records of the connection's base
 * structure variant, each with the IncludeBase action. ValidateSaving runs the inherited checks
 * first, then throws InvalidOperationException for the first rule that any record breaks.
 */
using SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords;
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class BaseApplicabilityReferenceObject : IntervalReferenceObject
    {
        public BaseApplicabilityReferenceObject(ProductsApplicabilityReference reference)
            : base(reference)
        { }

        protected override void ValidateSaving()
        {
            base.ValidateSaving();

            // A record fails when its StructureVariantID differs from the base structure variant
            // Id. With no records, neither check throws.
            if (ApplicabilityRecords
                .Any(r => r.StructureVariantID != Reference.Connection.References.StructureVariants.BaseStructureVariant.Id))
            {
                throw new InvalidOperationException(Messages.BaseApplicabilityBelongsToWrongStructureVariantError);
            }

            // Add or Exclude are rejected here; they belong to modified applicability.
            if (ApplicabilityRecords
                .Any(r => r.ApplicabilityAction != ApplicabilityActionType.IncludeBase))
            {
                throw new InvalidOperationException(Messages.BaseApplicabilityHasWrongActionKindError);
            }
        }
    }
}
