namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System.ComponentModel;

	/// <summary>
	/// Класс инициализации данных для редактора "дата-время" с поддержкой служебного времени(09-18)
	/// </summary>
	public class ProjectDateTimeEditRepositoryItemXMLData : SelroliaRepositoryItemXMLData
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public ProjectDateTimeEditRepositoryItemXMLData() : base()
		{
			// Off by default. When it is on, times entered outside working hours are shifted into
			// them.
			this.ShiftToWorkTimeAtValueChange = false;
		}

		/// <summary>
		/// Флаг, указывающий на необходимость сдвинуть время ввода на служебное при 
		/// изменения значения или последующей потере фокуса редактором
		/// при вводе даты и/или времени вне служебного
		/// </summary>
		[DefaultValue(false)]
		public bool ShiftToWorkTimeAtValueChange { get; set; }
	}
}
