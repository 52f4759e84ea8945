using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Класс объектов ссылки "Соответствие сложных иерархических связей".
	/// </summary>
	public class HierarchyLinkMatchesType : ClassObject
	{
		/// <summary>
		/// Создаёт объект типа класса объектов ссылки "Соответствие сложных иерархических связей".
		/// </summary>
		internal HierarchyLinkMatchesType(HierarchyLinkMatchesTypes owner) : base(owner)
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

		#region Свойства

		/// <summary>
		/// Соответствие.
		/// </summary>
		public bool IsHierarchyLinkMatches
		{
			get
			{
				// True also for classes derived from the "Match" type.
				return IsInherit(HierarchyLinkMatchesTypes.Keys.HierarchyLinkMatches);
			}
		}
		#endregion
	}
}
