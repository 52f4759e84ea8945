using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.OptionsUnits
{
	/// <summary>
	/// Единица измерения ресурса: коэффициент перевода в базовую единицу ресурса и стандартная
	/// единица справочника единиц. Идентификаторы поля и связи – этой сборки (см. README).
	/// </summary>
	public class OptionsUnitsReferenceObject : SpecialReferenceObject<OptionsUnitsReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Coefficient = new Guid("d5604fb8-4194-51ba-8430-ad0b0cb39d02");
		}

		public class RelationKeys
		{
			public static readonly Guid StandartUnitLink = new Guid("35c2c1e0-6ada-5188-9d73-497afada73a6");
		}

		internal OptionsUnitsReferenceObject(OptionsUnitsReference reference) : base(reference)
		{
		}

		public new OptionsUnitsType Class => (OptionsUnitsType)base.Class;

		/// <summary>
		/// Количество в базовой единице ресурса на одну эту единицу.
		/// </summary>
		public DoubleParameter Coefficient => (DoubleParameter)this[FieldKeys.Coefficient];

		/// <summary>
		/// Стандартная единица (справочник единиц измерения).
		/// </summary>
		public Unit StandartUnitLink => GetObject(RelationKeys.StandartUnitLink) as Unit;
	}
}
