using System;
using System.Collections.Generic;
using System.Linq;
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
		/// Links of the equipment.
		/// </summary>
		public static class Relations
		{
			/// <summary>
			/// Производственные подразделения, в которых есть оснащение (the link
			/// EquipmentObject.EquipmentFields.ProductionUnit names).
			/// </summary>
			public static readonly Guid ProductionUnits = new Guid("e619155b-e4a6-4618-8351-f7f5830a749d");
		}

		internal protected TechnologicalEquipmentReferenceObject(TechnologicalEquipmentReference reference)
			: base(reference)
		{ }

		/// <summary>
		/// Наименование оснащения: the object's text by its class's template.
		/// </summary>
		public string Name => ToString();

		/// <summary>
		/// Производственные подразделения, в которых есть оснащение; none when the object's class
		/// has no such link.
		/// </summary>
		public IEnumerable<ReferenceObject> ProductionUnits =>
			TryGetObjects(Relations.ProductionUnits, out var objects) ? objects : Enumerable.Empty<ReferenceObject>();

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
