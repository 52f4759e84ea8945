using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Класс объектов ссылки "Действия модификации".
	/// </summary>
	public class ModificationActionType : ClassObject
	{
		/// <summary>
		/// Создаёт объект типа класса объектов ссылки "Действия модификации".
		/// </summary>
		internal ModificationActionType(ModificationActionTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Действия модификации".
		/// </summary>
		public new ModificationActionTypes Classes
		{
			get
			{
				return (ModificationActionTypes)base.Classes;
			}
		}

		#region Свойства

		/// <summary>
		/// Удаление.
		/// </summary>
		public bool IsDeleteAction
		{
			// IsInherit tests the class against the type key, so derived classes count as the same
			// action too.
			get
			{
				return IsInherit(ModificationActionTypes.Keys.DeleteAction);
			}
		}

		/// <summary>
		/// Добавление.
		/// </summary>
		public bool IsAddAction
		{
			get
			{
				return IsInherit(ModificationActionTypes.Keys.AddAction);
			}
		}

		/// <summary>
		/// Редактирование.
		/// </summary>
		public bool IsEditAction
		{
			get
			{
				return IsInherit(ModificationActionTypes.Keys.EditAction);
			}
		}

		/// <summary>
		/// Замена.
		/// </summary>
		public bool IsReplaceAction
		{
			get
			{
				return IsInherit(ModificationActionTypes.Keys.ReplaceAction);
			}
		}

		/// <summary>
		/// Редактирование объекта.
		/// </summary>
		public bool IsEditObjectAction
		{
			get
			{
				return IsInherit(ModificationActionTypes.Keys.EditObjectAction);
			}
		}
		#endregion
	}
}
