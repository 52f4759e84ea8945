/*
 * Internal list of applicability fields. Members take implicit values 0 to 15 in declared order,
 * so inserting or reordering members shifts every later value.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.TermsBuilders.ApplicabilityTermsBuilder
{
    internal enum ApplicabilityFields
    {
        ReferenceID,
        LinkedObjectID,
        ProjectID,
        ProductID,
        Modification,
        StartNumberOfRange,
        EndNumberOfRange,
        StartVersionOfRange,
        EndVersionOfRange,
        ApplicabilityGroup,
        StartActionDate,
        EndActionDate,
        ApplicabilityAction,
        StructureVariantID,
        OptionCodes,
        OptionValueCodes
    }
}
