namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System.ComponentModel;

	/// <summary>
	/// Класс инициализации данных редактора списка вариантов
	/// </summary>
	public class RepositoryItemListFromLinkEditXMLData : SelroliaRepositoryItemXMLData
	{
		/// <summary>
		/// The GUIDs are stored as strings and stay null until set. IsEditable defaults to false.
		/// </summary>
		public RepositoryItemListFromLinkEditXMLData()
		{
		}

		/// <summary>
		/// Gets or sets a <see cref="System.String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string LinkGuid { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="System.String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string LinkObjectsGuid { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="System.String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string ParameterNameGuid { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="System.String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string ParameterValueGuid { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="System.Boolean"/> value.
		/// </summary>
		[DefaultValue(false)]
		public bool IsEditable { get; set; }
	}
}
