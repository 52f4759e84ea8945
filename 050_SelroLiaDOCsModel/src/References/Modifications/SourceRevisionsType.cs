using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Класс объектов ссылки "Исходные версии".
	/// </summary>
	public class SourceRevisionsType : ClassObject
	{
		/// <summary>
		/// Создаёт объект типа класса объектов ссылки "Исходные версии".
		/// </summary>
		internal SourceRevisionsType(SourceRevisionsTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Исходные версии".
		/// </summary>
		public new SourceRevisionsTypes Classes
		{
			get
			{
				return (SourceRevisionsTypes)base.Classes;
			}
		}

		#region Свойства

		/// <summary>
		/// Версия-источник.
		/// </summary>
		public bool IsSourceRevisionType
		{
			get
			{
				// True also for classes derived from the "Source revision" type.
				return IsInherit(SourceRevisionsTypes.Keys.SourceRevisionType);
			}
		}
		#endregion
	}
}
