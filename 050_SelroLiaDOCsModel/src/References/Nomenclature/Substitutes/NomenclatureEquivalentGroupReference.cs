using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	/// <summary>
	/// Список состава группы эквивалента (объект номенклатуры и его количество на единицу заменяемого).
	/// </summary>
	public class NomenclatureEquivalentGroupReference : SpecialReference<NomenclatureEquivalentGroupReferenceObject>
	{
		/// <summary>
		/// Код списка (связи эквивалента с составом группы); свой для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("7706e7fb-4cb8-517e-b90f-a397aad7350b");

		private NomenclatureEquivalentGroupReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		protected override NomenclatureEquivalentGroupReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new NomenclatureEquivalentGroupReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<NomenclatureEquivalentGroupReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override NomenclatureEquivalentGroupReference CreateReference(ParameterGroup masterGroup)
			{
				return new NomenclatureEquivalentGroupReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// This list has no class tree of its own.
				return null;
			}
		}
	}

	/// <summary>
	/// Строка состава группы эквивалента.
	/// </summary>
	public class NomenclatureEquivalentGroupReferenceObject : SpecialReferenceObject<NomenclatureEquivalentGroupReference>
	{
		/// <summary>
		/// Коды свои для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Amount = new Guid("9f2e0076-6ec9-5dfb-a91e-25aefc7714d4");
		}

		public static class RelationKeys
		{
			public static readonly Guid Nomenclature = new Guid("2f27eeb4-5129-5612-a2f0-d11e56d3a48a");
		}

		internal NomenclatureEquivalentGroupReferenceObject(NomenclatureEquivalentGroupReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Объект номенклатуры.
		/// </summary>
		public ReferenceObject Nomenclature
		{
			get => GetObject(RelationKeys.Nomenclature);
			set => SetLinkedObject(RelationKeys.Nomenclature, value);
		}

		/// <summary>
		/// Количество на единицу заменяемого объекта.
		/// </summary>
		public DoubleParameter Amount => (DoubleParameter)this[FieldKeys.Amount];
	}
}
