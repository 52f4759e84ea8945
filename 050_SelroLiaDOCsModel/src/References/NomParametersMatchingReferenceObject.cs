/*
 * Models one match row, which pairs a nomenclature parameter with a parameter of the linked
 * reference; both are stored as Guid values under the FieldKeys ids.
 */
using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Соответствие параметра номенклатуры параметру связанного справочника.
	/// </summary>
	public class NomParametersMatchingReferenceObject : SpecialReferenceObject<NomParametersMatchingReference>
	{
		public static class FieldKeys
		{
			/// <summary>
			/// Параметр номенклатуры.
			/// </summary>
			public static readonly Guid NomenclatureParameter = new Guid("8da55e73-e3f4-4a13-910f-06e7aff1b13e");

			/// <summary>
			/// Параметр связанного справочника.
			/// </summary>
			public static readonly Guid LinkedReferenceParameter = new Guid("d445e8dc-70c1-45b7-9d2d-7a86921cfc46");
		}

		internal NomParametersMatchingReferenceObject(NomParametersMatchingReference reference) : base(reference)
		{
		}

		/// <summary>
		/// The cast expects a GuidParameter under this key and throws InvalidCastException
		/// otherwise; the same holds for LinkedReferenceParameter.
		/// </summary>
		public GuidParameter NomenclatureParameter => (GuidParameter)this[FieldKeys.NomenclatureParameter];

		public GuidParameter LinkedReferenceParameter => (GuidParameter)this[FieldKeys.LinkedReferenceParameter];
	}
}
