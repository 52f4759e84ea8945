/*
 * Maps each InstancesMappingType value to its display text from the resource strings through an
 * extension method, so callers can write mappingType.GetInstanceMappingTypeStringValue().
 */
namespace SelroLia.DOCs.Model.References.ObjectsInstances
{
	using Resources = SelroLia.DOCs.Resources;
	using Data;
	using SelroLia.DOCs.Resources.Strings;

	public static class InstancesMappingTypeHelper
	{
		public static string GetInstanceMappingTypeStringValue(this InstancesMappingType mappingType)
		{
			switch (mappingType)
			{
				case InstancesMappingType.None:
					return Texts.EmptyDataOneText;

				case InstancesMappingType.Direct:
					return Texts.DirectMappingText;

				case InstancesMappingType.Replacement:
					return Texts.ReplacementText;

				case InstancesMappingType.Decomposition:
					return Texts.DecompositionText;

				case InstancesMappingType.Aggregation:
					return Texts.AggregationText;

				case InstancesMappingType.SourceDeleted:
					return Texts.SourceInstanceDeletedText;

				// Any value outside the six named cases, such as an integer cast to the enum,
				// yields null rather than an exception, so callers must handle a null text.
				default:
					return null;
			}
		}
	}
}
