using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	/// <summary>
	/// Аналог: заменяемый объект заменяется одним объектом номенклатуры в том же количестве.
	/// </summary>
	public class NomenclatureAnalogueReferenceObject : NomenclatureSubstituteReferenceObject
	{
		/// <summary>
		/// Коды связей свои для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static class RelationKeys
		{
			/// <summary>
			/// Объект номенклатуры, которым заменяют.
			/// </summary>
			public static readonly Guid Substitute = new Guid("7637e4d4-1b9b-548a-9ac7-b41f6a5d1035");
		}

		internal NomenclatureAnalogueReferenceObject(NomenclatureSubstitutesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Объект номенклатуры, которым заменяют.
		/// </summary>
		public ReferenceObject Substitute
		{
			get => GetObject(RelationKeys.Substitute);
			set => SetLinkedObject(RelationKeys.Substitute, value);
		}

		public override IEnumerable<NomenclatureHierarchyLink> CreateReplacement(ReferenceObject parentObject, DoubleParameter amount)
		{
			var substitute = Substitute;
			if (substitute == null)
				return new NomenclatureHierarchyLink[0];

			return new[] { CreateLink(substitute, parentObject, amount.Value) };
		}
	}
}
