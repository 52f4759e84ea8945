namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// A waiting dialog; a true from NextStep means the user cancelled the wait.
	/// </summary>
	public interface IWaitingDialog
	{
		#region Методы
		/// <summary>
		/// canCancel sets whether the user can cancel.
		/// </summary>
		void Show(string caption, bool canCancel); 

		void Hide();

		/// <summary>
		/// Обработка перехода к следующему этапу ожидания
		/// </summary>
		/// <returns> Отмена ожидания </returns>
		bool NextStep();

		/// <summary>
		/// Обработка перехода к следующему этапу ожидания
		/// </summary>
		/// <param name="description"> Описание этапа ожидания </param>
		/// <param name="progress"> Текущее значение прогресса на этапе </param>
		/// <returns> Отмена ожидания </returns>
		bool NextStep(string description, double? progress);
		#endregion Методы
	}
}
