using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Дерево типов классов ссылки "Исходные версии".
	/// </summary>
	public class SourceRevisionsTypes : SpecialClassTree<SourceRevisionsType>
	{
		#region Ключи типов классов объектов

		public class Keys
		{
			/// <summary>
			/// Ключ типа класса объекта "Версия-источник".
			/// </summary>
			public static readonly Guid SourceRevisionType = new Guid("07544503-2211-41a1-8eae-8fffbc140cad");
		}
		#endregion

		/// <summary>
		/// Создаёт объект дерева типов классов ссылки "Исходные версии".
		/// </summary>
		/// <param name="group">Группа параметров, для которых загружается дерево типов классов.</param>
		internal SourceRevisionsTypes(ParameterGroup group) : base(group)
		{
		}

		#region Типы классов объектов

		/// <summary>
		/// Тип класса "Версия-источник".
		/// </summary>
		public SourceRevisionsType SourceRevisionType
		{
			get
			{
				return Find(Keys.SourceRevisionType);
			}
		}
		#endregion

		/// <summary>
		/// Every class in this tree gets the same CLR type regardless of guid.
		/// </summary>
		protected override SourceRevisionsType CreateClassObject(Guid classGuid)
		{
			return new SourceRevisionsType(this);
		}
	}
}
