using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Technology.References
{
	/// <summary>
	/// Объект справочника "Технологическое оснащение".
	/// </summary>
	public class TechnologicalEquipmentReferenceObject : SpecialReferenceObject<TechnologicalEquipmentReference>
	{
		/// <summary>
		/// Link ids of this build's own (version 5 UUIDs, URL namespace, of the member's full name).
		/// </summary>
		public static class Relations
		{
			/// <summary>
			/// Производственные подразделения, в которых есть оснащение.
			/// </summary>
			public static readonly Guid ProductionUnits = new Guid("e361389b-4daf-5460-b940-ce6a74f671c4");
		}

		internal protected TechnologicalEquipmentReferenceObject(TechnologicalEquipmentReference reference)
			: base(reference)
		{ }

		/// <summary>
		/// The object's parameter with the given id.
		/// </summary>
		public Parameter this[Guid parameterGuid] => ParameterValues[parameterGuid];

		/// <summary>
		/// The objects linked through the given link; false, with no list, when the object's class
		/// has no such link.
		/// </summary>
		protected bool TryGetObjects(Guid linkGuid, out List<ReferenceObject> objects)
		{
			var relation = FindRelation(linkGuid);
			objects = relation == null ? null : GetObjects(relation);
			return objects != null;
		}
	}
}
