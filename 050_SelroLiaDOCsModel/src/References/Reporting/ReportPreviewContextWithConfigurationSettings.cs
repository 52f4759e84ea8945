namespace SelroLia.DOCs.Model.References.Reporting
{
	using SelroLia.Reporting;

	/// <summary>
	/// Предоставляет доступ к данным необходимым при печати шаблона с контекстом для предварительного просмотра.
	/// </summary>
	public class ReportPreviewContextWithConfigurationSettings : ReportPreviewContext, IReportGenerationContextWithConfigurationSettings, ISupportReferenceWithConfigurationSettings
	{
		private ReportContextManagerWithConfigurationSettings _contextManager;

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		internal ReportPreviewContextWithConfigurationSettings()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="referenceObject">Объект справочника.</param>
		/// <param name="link">Ссылка.</param>
		/// <param name="report">Шаблон.</param>
		internal ReportPreviewContextWithConfigurationSettings(ReferenceObject referenceObject, ComplexHierarchyLink link, OutputDocument report)
			: base(referenceObject, link, report)
		{
			// The setter serializes the reference's current settings into text at creation.
			ContextManager.ConfigurationSettings = referenceObject.Reference.ConfigurationSettings;
		}

		#region Контекст
		/// <summary>
		/// Возвращает или задает параметры контекста документа.
		/// </summary>
		public string ConfigurationSettingsInfo
		{
			get { return ContextManager.ConfigurationSettingsInfo; }
			set { ContextManager.ConfigurationSettingsInfo = value; }
		}
		#endregion

		/// <summary>
		/// Возвращает ссылку на справочник.
		/// </summary>
		public override Reference Reference
		{
			get { return ContextManager.Reference; }
		}

		/// <summary>
		/// The explicit interface returns the base reference so the context manager does not
		/// re-enter itself through the overriding Reference property.
		/// </summary>
		Reference ISupportReferenceWithConfigurationSettings.Reference => base.Reference;

		public override void CopyFrom(IReportGenerationContext context)
		{
			// The base data is copied first, then the settings text, and changing that text
			// triggers a reload on the next access.
			base.CopyFrom(context);

			if (context is IReportGenerationContextWithConfigurationSettings ctx)
			{
				ConfigurationSettingsInfo = ctx.ConfigurationSettingsInfo;
			}
		}

		/// <summary>
		/// Возвращает класс, содержащий всю необходимую информацию и методы к работе с контекстом.
		/// </summary>
		private ReportContextManagerWithConfigurationSettings ContextManager
		{
			// Created lazily because the manager reads Reference through this object, which must
			// be constructed first.
			get { return _contextManager ?? (_contextManager = new ReportContextManagerWithConfigurationSettings(this)); }
		}

		internal override void ResetConfigurationSettings()
		{
			ContextManager.ResetConfigurationSettings();
		}
	}
}
