namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System.ComponentModel;

	/// <summary>
	/// Класс инициализации данных для <see cref="DevExpress.XtraEditors.Repository.RepositoryItemTextEdit"/>, с возможностью ввода подсказок
	/// </summary>
	public class RepositoryTextWithHintsEditXMLData : RepositoryBaseEditItemXMLData
	{
		#region Конструкторы
		/// <summary>
		/// Конструктор
		/// </summary>
		public RepositoryTextWithHintsEditXMLData() : base()
		{
		}
		#endregion
		#region Свойства
		/// <summary>
		/// Флаг, указывающий на возможность ввода подсказок
		/// </summary>
		[DefaultValue(false)]
		public bool HintsMode { get; set; }
		#endregion
	}
}
