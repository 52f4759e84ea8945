using System.Collections.Generic;

using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;
using System.Linq;

namespace SelroLia.DOCs.Model.References.Links
{
	/// <summary>
	/// Менеджер, отвечающий за связь "один к одному" с иерархическими объектами
	/// </summary>
	public sealed class OneToOneLinkToComplexHierarchyManager : RelationManager<OneToOneLinkToComplexHierarchy>
	{
		#region Конструкторы

		internal OneToOneLinkToComplexHierarchyManager(DesktopObject owner) : base(owner)
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Свойство, возвращающее коллекцию групп связей, содержащихся в текущем менеджере.
		/// </summary>
		public override ParameterGroupCollection LinkGroups
		{
			// The set of groups is computed on each access from the owner's reference structure
			// and is not cached.
			get => OwnerDesktopObject.Reference.ParameterGroup.Links.GetToOneLinksToComplexHierarchy(OwnerDesktopObject);
		}

		/// <summary>
		/// Метод, возвращающий список заданных иерархических ссылок всех связей менеджера.
		/// </summary>
		/// <returns>Коллекция объектов <see cref="SelroLia.DOCs.Model.References.Links.ComplexHierarchyLink"/>.</returns>
		public List<ComplexHierarchyLink> ToComplexHierarchyLinkList() => this.Select(link => link.LinkedComplexLink).Where(l => l != null).ToList();

		#endregion

		#region Методы

		/// <summary>
		/// Создает связь по справочнику иерархических ссылок (ComplexHierarchyLinkReference).
		/// </summary>
		/// <param name="linkGroup">Группа, определяющая связь которую необходимо создать.</param>
		/// <param name="relationManager">Менеджер, создаваемой связи.</param>
		/// <returns>Экземпляр созданной связи.</returns>
		protected override OneToOneLinkToComplexHierarchy CreateLinkInstance(ParameterGroup linkGroup, RelationManager<OneToOneLinkToComplexHierarchy> relationManager)
		{
			// The passed relationManager parameter is not used; the new link is always bound to
			// this manager's owner.
			return new OneToOneLinkToComplexHierarchy(linkGroup, this);
		}

		#endregion
	}
}
