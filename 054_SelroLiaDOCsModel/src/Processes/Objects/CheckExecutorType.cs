namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Способ получения исполнителя шага "Работа" (значение поля WorkObject.Fields.CheckExecutorType).
	/// </summary>
	public enum CheckExecutorType
	{
		/// <summary>
		/// Исполнители из настроек шага.
		/// </summary>
		Simple = 0,

		/// <summary>
		/// Сначала исполнитель, назначенный шагу в данных процесса.
		/// </summary>
		CheckUser = 1,

		/// <summary>
		/// Исполнителя назначает исполнитель предыдущего шага.
		/// </summary>
		CheckAndDelegateUser = 2
	}
}
