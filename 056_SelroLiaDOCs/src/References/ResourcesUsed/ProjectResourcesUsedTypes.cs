using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	/// <summary>
	/// Класс, описывающий класс объекта справочника "Ссылки на ресурсы" (ссылки на ресурсы в задачах)
	/// </summary>
	public class ResourcesUsedType : ClassObject
	{
		/// <summary>
		/// Instances are created only by the owning class tree, so every class object is bound to
		/// one ResourcesUsedTypes instance.
		/// </summary>
		internal ResourcesUsedType(ResourcesUsedTypes owner)
			: base(owner)
		{ }

		/// <summary>
		/// Классы объекта «Ссылки на ресурсы»
		/// </summary>
		public new ResourcesUsedTypes Classes => (ResourcesUsedTypes)base.Classes;

		/// <summary>
		/// Задана ссылка на ресурс в задаче для не оборотных ресурсов (у объекта класс «Ссылка на ресурсы для не оборотных ресурсов» или его наследник)
		/// </summary>
		public bool IsNonExpendableResourcesUsedReference => IsInherit(ResourcesUsedTypes.Keys.NonExpendableResourcesUsedReference);

		/// <summary>
		/// Задана ссылка на ресурс в задаче (у объекта класс «Ссылка на ресурсы в задачах для оборотных ресурсов» или его наследник)
		/// </summary>
		public bool IsExpendableResourcesUsedReference => IsInherit(ResourcesUsedTypes.Keys.ExpendableResourcesUsedReference);

		/// <summary>
		/// Задана ссылка на ресурс в задаче для группы (у объекта класс «Ссылка на ресурсы в задачах для групп ресурсов» или его наследник)
		/// </summary>
		public bool IsGroupUsedResourcesUsedReference => IsInherit(ResourcesUsedTypes.Keys.GroupUsedResourcesUsedReference);
	}

	/// <summary>
	/// Класс, описывающий классы объекта справочника "Ссылки на ресурсы" (ссылки на ресурсы в задачах)
	/// </summary>
	public class ResourcesUsedTypes : SpecialClassTree<ResourcesUsedType>
	{
		/// <summary>
		/// Ключи известных классов объекта справочника "Ссылки на ресурсы" (ссылки на ресурсы в задачах)
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Ссылка на ресурс в задаче для не оборотных ресурсов
			/// </summary>
			public static readonly Guid NonExpendableResourcesUsedReference = new Guid("8473c817-68fd-479c-a4c3-d6b3b405ea5d");

			/// <summary>
			/// Ссылка на ресурс в задаче
			/// </summary>
			public static readonly Guid ExpendableResourcesUsedReference = new Guid("556ce914-6c1c-4e31-afb7-406b354127af");

			/// <summary>
			/// Ссылка на ресурс в задаче для группы
			/// </summary>
			public static readonly Guid GroupUsedResourcesUsedReference = new Guid("6e5e60e0-52ef-43a7-ae84-626b26892686");
		}

		/// <summary>
		/// Built from the reference's parameter group, which supplies the class hierarchy these
		/// keys are looked up in.
		/// </summary>
		internal ResourcesUsedTypes(ParameterGroup group)
			: base(group)
		{ }

		/// <summary>
		/// Класс объекта «Ссылка на ресурсы для не оборотных ресурсов»
		/// </summary>
		public ResourcesUsedType NonExpendableResourcesUsedReference => base.Find(Keys.NonExpendableResourcesUsedReference);

		/// <summary>
		/// Класс объекта «Ссылка на ресурс в задаче»
		/// </summary>
		public ResourcesUsedType ExpendableResourcesUsedReference => base.Find(Keys.ExpendableResourcesUsedReference);

		/// <summary>
		/// Класс объекта «Ссылки на ресурсы в задачах для групп ресурсов»
		/// </summary>
		public ResourcesUsedType GroupUsedResourcesUsedReference => base.Find(Keys.GroupUsedResourcesUsedReference);

		/// <inheritdoc/>
		protected override ResourcesUsedType CreateClassObject(Guid classGuid)
		{
			// The class Guid is not used: every known or derived class gets the same wrapper type,
			// and the Is... checks tell the kinds apart by inheritance from the keys.
			return new ResourcesUsedType(this);
		}
	}
}
