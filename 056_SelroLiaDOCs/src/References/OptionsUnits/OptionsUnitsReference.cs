using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.OptionsUnits
{
	/// <summary>
	/// Единица измерения ресурса: коэффициент к базовой единице и стандартная единица.
	/// </summary>
	public class OptionsUnitsReference : SpecialReference<OptionsUnitsReferenceObject>
	{
		/// <summary>
		/// Фабрика, которая будет создавать ссылки на OptionsUnitsReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<OptionsUnitsReference, OptionsUnitsTypes>
		{
			internal Factory()
			{
			}

			public override OptionsUnitsReference CreateReference(ParameterGroup masterGroup)
			{
				return new OptionsUnitsReference(masterGroup);
			}

			public override OptionsUnitsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new OptionsUnitsTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника OptionsUnitsReference (идентификатор этой сборки, см. README).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("0a7b92e4-d518-5533-b03c-b69d4a34ff49");

		private OptionsUnitsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new OptionsUnitsTypes Classes => (OptionsUnitsTypes)base.Classes;

		protected override OptionsUnitsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is OptionsUnitsType ? new OptionsUnitsReferenceObject(this) : null;
		}
	}
}
