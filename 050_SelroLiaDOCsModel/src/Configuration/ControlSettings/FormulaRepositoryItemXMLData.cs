namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Представляет данные инициализации формулы
	/// </summary>
	public class FormulaRepositoryItemXMLData : SelroliaRepositoryItemXMLData
	{

		#region FormulaCreatorType
		/// <summary>
		/// Возвращает или задает значение типа формулы
		/// </summary>
		[DefaultValue("")]
		public string FormulaCreatorType
		{ get; set; }
		#endregion

		/// <summary>
		/// Возвращает или задает значение типа расширения формулы
		/// </summary>
		[DefaultValue("")]
		public string ExtensionType { get; set; }
	}
}
