using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Ссылка "Соответствие сложных иерархических связей".
	/// </summary>
	public class HierarchyLinkMatchesReference : SpecialReference<HierarchyLinkMatchesReferenceObject>
	{
		/// <summary>
		/// Фабрика создания ссылки "Соответствие сложных иерархических связей".
		/// </summary>
		public class Factory : SpecialReferenceFactory<HierarchyLinkMatchesReference, HierarchyLinkMatchesTypes>
		{
			internal Factory()
			{
			}

			public override HierarchyLinkMatchesReference CreateReference(ParameterGroup masterGroup)
			{
				return new HierarchyLinkMatchesReference(masterGroup);
			}

			public override HierarchyLinkMatchesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new HierarchyLinkMatchesTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создаёт ссылку "Соответствие сложных иерархических связей".
		/// </summary>
		/// <param name="masterGroup">Главная группа параметров.</param>
		private HierarchyLinkMatchesReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Соответствие сложных иерархических связей".
		/// </summary>
		public new HierarchyLinkMatchesTypes Classes
		{
			get
			{
				return (HierarchyLinkMatchesTypes)base.Classes;
			}
		}

		/// <summary>
		/// Null for classes outside this tree, so foreign classes produce no object.
		/// </summary>
		protected override HierarchyLinkMatchesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is HierarchyLinkMatchesType)
			{
				return new HierarchyLinkMatchesReferenceObject(this);
			}

			return null;
		}
	}
}
