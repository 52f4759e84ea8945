using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Справочник категорий заданий. Код свой для этой сборки (UUID версии 5 от имени поля).
	/// </summary>
	public class CategoryReference : SpecialReference<CategoryReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("a9e84c97-3b20-5efe-9695-1c2b60314170");

		public CategoryReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private CategoryReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		protected override CategoryReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new CategoryReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<CategoryReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override CategoryReference CreateReference(ParameterGroup masterGroup)
			{
				return new CategoryReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Категория заданий.
	/// </summary>
	public class CategoryReferenceObject : SpecialReferenceObject<CategoryReference>
	{
		internal CategoryReferenceObject(CategoryReference reference) : base(reference)
		{
		}
	}
}
