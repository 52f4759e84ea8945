using System;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Класс описывает коллекцию классов спрaвочника "Бизнес-процессы".
	/// </summary>
	public static class ProcessesClasses
	{
		#region Поля

		/// <summary>
		/// Уникальный идентификатор элемента иерархии справочника "Бизнес-процессы".
		/// </summary>
		public static readonly Guid Process = new Guid("7e79e521-18a4-448b-ba2b-0266749b4e21");

		/// <summary>
		/// Уникальный идентификатор элемента иерархии справочника "Бизнес-процессы".
		/// </summary>
		public static readonly Guid Workflow = new Guid("faafea0f-ce13-4d40-b668-57ea3cb4a9f7");

		#endregion // Поля
	}
}
