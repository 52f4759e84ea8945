using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект справочника "Интервал применимости".
	/// </summary>
	public class ApplicabilityInterval : IntervalReferenceObject
	{
		internal ApplicabilityInterval(ProductsApplicabilityReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Код первого продукта из интервала.
		/// </summary>
		public GuidParameter StartProductGuid => (GuidParameter)this[FieldKeys.StartProductGuid];

		/// <summary>
		/// Код последнего продукта из интервала.
		/// </summary>
		public GuidParameter EndProductGuid => (GuidParameter)this[FieldKeys.EndProductGuid];
	}
}
