using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Класс объектов ссылки "Изменения".
	/// </summary>
	public class ModificationType : ClassObject
	{
		/// <summary>
		/// Создаёт объект типа класса объектов ссылки "Изменения".
		/// </summary>
		internal ModificationType(ModificationTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Изменения".
		/// </summary>
		public new ModificationTypes Classes
		{
			get
			{
				return (ModificationTypes)base.Classes;
			}
		}

		#region Свойства

		/// <summary>
		/// Изменение.
		/// </summary>
		public bool IsModification
		{
			get
			{
				// True for the "Modification" type and its descendants; ModificationReference uses
				// it to choose ModificationObject.
				return IsInherit(ModificationTypes.Keys.Modification);
			}
		}
		#endregion
	}
}
