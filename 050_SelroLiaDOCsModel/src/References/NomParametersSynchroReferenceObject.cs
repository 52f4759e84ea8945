using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Настройка синхронизации параметров вида номенклатуры со связанным справочником.
	/// </summary>
	public class NomParametersSynchroReferenceObject : SpecialReferenceObject<NomParametersSynchroReference>
	{
		public static class FieldKeys
		{
			/// <summary>
			/// Вид номенклатуры.
			/// </summary>
			public static readonly Guid NomenclatureClass = new Guid("324a7bf4-076f-438f-a390-9a6b8febdb78");

			/// <summary>
			/// Связанный справочник.
			/// </summary>
			public static readonly Guid LinkedReference = new Guid("a54c8fdd-143f-4b9c-af10-5cdc805a3962");

			/// <summary>
			/// Класс связанного справочника.
			/// </summary>
			public static readonly Guid LinkedReferenceClass = new Guid("4e4b115e-45e2-43e5-be6f-e9f87d016cc1");

			/// <summary>
			/// Связь номенклатуры со связанным справочником.
			/// </summary>
			public static readonly Guid LinkGuidToLinkedReference = new Guid("b27605d3-bad8-499c-a1d5-aed6a3cc98f4");

			/// <summary>
			/// Распространять на наследников класса.
			/// </summary>
			public static readonly Guid UseLinkedInheritClasses = new Guid("1b7b488c-dbc9-40be-ab7f-02a9e2e41561");
		}

		public static class RelationKeys
		{
			/// <summary>
			/// Соответствие параметров.
			/// </summary>
			public static readonly Guid NomParametersMatching = new Guid("a80731b4-1115-410c-89c6-91e546d514d2");
		}

		internal NomParametersSynchroReferenceObject(NomParametersSynchroReference reference) : base(reference)
		{
		}

		public GuidParameter NomenclatureClass => (GuidParameter)this[FieldKeys.NomenclatureClass];

		public GuidParameter LinkedReference => (GuidParameter)this[FieldKeys.LinkedReference];

		public GuidParameter LinkedReferenceClass => (GuidParameter)this[FieldKeys.LinkedReferenceClass];

		public GuidParameter LinkGuidToLinkedReference => (GuidParameter)this[FieldKeys.LinkGuidToLinkedReference];

		public BooleanParameter UseLinkedInheritClasses => (BooleanParameter)this[FieldKeys.UseLinkedInheritClasses];

		/// <summary>
		/// Соответствие параметров номенклатуры параметрам связанного справочника.
		/// </summary>
		public List<NomParametersMatchingReferenceObject> NomParametersMatching
			=> GetObjects(RelationKeys.NomParametersMatching).OfType<NomParametersMatchingReferenceObject>().ToList();
	}
}
