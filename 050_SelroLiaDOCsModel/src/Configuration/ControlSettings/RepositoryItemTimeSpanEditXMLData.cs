namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System.ComponentModel;

	/// <summary>
	/// Класс инициализации данных для <see cref="DevExpress.XtraEditors.Repository.RepositoryItemTextEdit"/>, используемых для редактирования значения Временного интервала
	/// </summary>
	public class RepositoryItemTimeSpanEditXMLData : SelroliaRepositoryItemXMLData
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public RepositoryItemTimeSpanEditXMLData() : base()
		{
			// All units are shown by default to match the DefaultValue attributes. AllowNegative
			// stays false, so negative intervals are off unless enabled.
			this.ShowDays = true;
			this.ShowHours = true;
			this.ShowMinutes = true;
			this.ShowSeconds = true;
		}

		#region ShowDays
		/// <summary>
		/// Gets or sets a <see cref="bool"/> value.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowDays { get; set; }
		#endregion

		#region ShowHours
		/// <summary>
		/// Gets or sets a <see cref="bool"/> value.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowHours { get; set; }
		#endregion

		#region ShowMinutes

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowMinutes { get; set; }
		#endregion

		#region ShowSeconds

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowSeconds { get; set; }
		#endregion

		#region AllowNegative

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value.
		/// </summary>
		[DefaultValue(false)]
		public bool AllowNegative { get; set; }
		#endregion
	}
}
