using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Дерево типов классов ссылки "Соответствие сложных иерархических связей".
	/// </summary>
	public class HierarchyLinkMatchesTypes : SpecialClassTree<HierarchyLinkMatchesType>
	{
		#region Ключи типов классов объектов

		public class Keys
		{
			/// <summary>
			/// Ключ типа класса объекта "Соответствие".
			/// </summary>
			public static readonly Guid HierarchyLinkMatches = new Guid("c7e4b896-780d-49cb-b32d-461dfca3bbf1");
		}
		#endregion

		/// <summary>
		/// Создаёт объект дерева типов классов ссылки "Соответствие сложных иерархических связей".
		/// </summary>
		/// <param name="group">Группа параметров, для которых загружается дерево типов классов.</param>
		internal HierarchyLinkMatchesTypes(ParameterGroup group) : base(group)
		{
		}

		#region Типы классов объектов

		/// <summary>
		/// Тип класса "Соответствие".
		/// </summary>
		public HierarchyLinkMatchesType MatchesType
		{
			get
			{
				return Find(Keys.HierarchyLinkMatches);
			}
		}
		#endregion

		/// <summary>
		/// Every class of this tree is a HierarchyLinkMatchesType regardless of guid.
		/// </summary>
		protected override HierarchyLinkMatchesType CreateClassObject(Guid classGuid)
		{
			return new HierarchyLinkMatchesType(this);
		}
	}
}
