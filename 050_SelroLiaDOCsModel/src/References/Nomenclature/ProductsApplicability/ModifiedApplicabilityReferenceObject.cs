/*
 * Enforces on save that a modified applicability object describes closed, signed changes.
 * ValidateSaving runs the inherited checks, then picks the records to check and throws
 * InvalidOperationException for the first rule they break.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators;
using SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class ModifiedApplicabilityReferenceObject : IntervalReferenceObject
    {
        public ModifiedApplicabilityReferenceObject(ProductsApplicabilityReference reference) : base(reference)
        {
        }

        protected override void ValidateSaving()
        {
            base.ValidateSaving();

            // A record is skipped only if it lies on the base variant and spans the full
            // MinNumberValue to MaxNumberValue range. Every other record goes through the checks
            // below.
            var recordsToCheck = ApplicabilityRecords.Where(r =>
                r.StartNumberOfRange != NumberRange.MinNumberValue ||
                r.EndNumberOfRange != NumberRange.MaxNumberValue || 
                r.StructureVariantID != this.Reference.Connection.References.StructureVariants.BaseStructureVariant.Id).ToList();

            // A checked record can only be on the base variant if its range is narrowed, and that
            // is rejected.
            if (recordsToCheck.Any(r =>
                r.StructureVariantID == this.Reference.Connection.References.StructureVariants.BaseStructureVariant.Id))
            {
                throw new InvalidOperationException(Messages.ModifiedApplicabilityBelongsToWrongStructureVariantError);
            }

            // Only Add and Exclude pass; IncludeBase fails here.
            if (recordsToCheck.Any(r =>
                r.ApplicabilityAction != ApplicabilityActionType.Exclude &&
                r.ApplicabilityAction != ApplicabilityActionType.Add))
            {
                throw new InvalidOperationException(Messages.ModifiedApplicabilityHasWrongActionKindError);
            }

            // An end number or end version equal to MaxNumberValue means an open range, which is
            // not allowed.
            if (recordsToCheck.Any(r =>
                r.EndNumberOfRange == NumberRange.MaxNumberValue ||
                r.EndVersionOfRange == NumberRange.MaxNumberValue))
            {
                throw new InvalidOperationException(Messages.ModifiedApplicabilityCanHasOnlyClosedNumberError);
            }
        }
    }
}
