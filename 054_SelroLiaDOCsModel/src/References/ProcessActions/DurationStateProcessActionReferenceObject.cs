using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
	/// <summary>
	/// Капсулирует логику объекта справочника "Действия процессов" имеющего состояния и продолжительность.
	/// </summary>
	public class DurationStateProcessActionReferenceObject : StateProcessActionReferenceObject, IDurationStateProcessAction
	{
		#region Классы

		/// <summary>
		/// Ключи полей объекта справочника
		/// </summary>
		public class FieldKeys
		{
			#region Поля

			/// <summary>
			/// Ключ поля выполнение до, процесса
			/// </summary>
			public static readonly System.Guid PlanEndTime = new System.Guid("35c1e484-2df5-4aea-b721-759abe87b85e");

			#endregion // Поля
		}

		#endregion // Классы

		#region Инфраструктура

		/// <summary>
		/// Constructed only by the process actions reference, like the other action types.
		/// </summary>
		internal DurationStateProcessActionReferenceObject(ProcessActionsReference reference) : base(reference) { }

		#endregion // Инфраструктура

		#region Свойства

		/// <summary>
		/// Планируемая дата окончания
		/// </summary>
		public DateTimeParameter PlanEndTime => (DateTimeParameter)this[FieldKeys.PlanEndTime];

		#endregion // Свойства
	}
}
