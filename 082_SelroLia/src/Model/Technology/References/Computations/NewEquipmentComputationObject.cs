/*
 * Computation that also carries a search filter, stored as text in the Filter field and rebuilt
 * through the reference's connection.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.Model.Technology.References.Computations
{
	public class NewEquipmentComputationObject : ComputationObject
	{
        internal NewEquipmentComputationObject(ComputationsReference reference)
            : base(reference)
        {
        }

        public StringParameter FilterParameter
        {
            get { return (StringParameter)this[FieldKeys.Filter]; }
        }

        public Filter Filter
        {
            // Deserializes FilterParameter.Value on every read, so each access reflects the
            // currently stored text.
            get { return Filter.Deserialize(FilterParameter.Value, Reference.Connection); }
        }
	}
}
