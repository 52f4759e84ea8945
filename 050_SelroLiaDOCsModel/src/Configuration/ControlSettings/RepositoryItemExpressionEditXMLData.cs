namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Класс инициализации данных для редактора выражения
	/// </summary>
	public class RepositoryItemExpressionEditXMLData : SelroliaRepositoryItemXMLData
	{
		/// <summary>
		/// The three GUIDs are stored as strings and stay null until set. Nothing is checked here.
		/// </summary>
		public RepositoryItemExpressionEditXMLData()
		{
		}

		/// <summary>
		/// Gets or sets a <see cref="String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string LinkGuid { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string ParameterNameGuid { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string ParameterDescriptionGuid { get; set; }
	}
}
