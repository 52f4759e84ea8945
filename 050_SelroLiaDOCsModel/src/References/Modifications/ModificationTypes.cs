using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Дерево типов классов ссылки "Изменения".
	/// </summary>
	public class ModificationTypes : SpecialClassTree<ModificationType>
	{
		#region Ключи типов классов объектов

		public class Keys
		{
			/// <summary>
			/// Ключ типа класса объекта "Изменение".
			/// </summary>
			public static readonly Guid Modification = new Guid("f40ea698-bfaa-4143-9534-6276ddec0955");
		}
		#endregion

		/// <summary>
		/// Создаёт объект дерева типов классов ссылки "Изменения".
		/// </summary>
		/// <param name="group">Группа параметров, для которых загружается дерево типов классов.</param>
		internal ModificationTypes(ParameterGroup group) : base(group)
		{
		}

		#region Типы классов объектов

		/// <summary>
		/// Тип класса "Изменение".
		/// </summary>
		public ModificationType Modification
		{
			get
			{
				return Find(Keys.Modification);
			}
		}
		#endregion

		/// <summary>
		/// Single CLR type for all classes; IsModification tells them apart.
		/// </summary>
		protected override ModificationType CreateClassObject(Guid classGuid)
		{
			return new ModificationType(this);
		}
	}
}
