/*
 * Report generation context that also carries configuration settings, keeping them in a manager
 * object created on first use. Each constructor runs the base constructor first and then seeds the
 * manager's settings from the relevant reference, except the parameter-group one.
 */
namespace SelroLia.DOCs.Model.References.Reporting
{
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Model.Search.Path;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.Reporting;

	public class ReportGenerationContextWithConfigurationSettings : ReportGenerationContext, IReportGenerationContextWithConfigurationSettings, ISupportReferenceWithConfigurationSettings
	{
		/// <summary>
		/// Backing field for ContextManager; stays null until that property is first read.
		/// </summary>
		private ReportContextManagerWithConfigurationSettings _contextManager;

		internal ReportGenerationContextWithConfigurationSettings()
		{
		}

		internal ReportGenerationContextWithConfigurationSettings(Reference reference)
			: base(reference)
		{
			ContextManager.ConfigurationSettings = reference.ConfigurationSettings;
		}

		internal ReportGenerationContextWithConfigurationSettings(IEnumerable<ReferenceObjectWithLink> objects, ReportContentType contentType = ReportContentType.ObjectTemplate)
			: base(objects, contentType)
		{
			// Settings are taken only from the first object's reference, and are null when the
			// sequence is null or empty.
			ContextManager.ConfigurationSettings = objects?.FirstOrDefault()?.ReferenceObject?.Reference.ConfigurationSettings;
		}

		internal ReportGenerationContextWithConfigurationSettings(ReferenceObject obj, ComplexHierarchyLink link, ReportContentType contentType = ReportContentType.Table)
			: base(obj, link, contentType)
		{
			ContextManager.ConfigurationSettings = obj?.Reference.ConfigurationSettings;
		}

		internal ReportGenerationContextWithConfigurationSettings(ParameterGroup parameterGroup, ReferencePath referencePath)
			: base(parameterGroup, referencePath)
		{
		}

		public string ConfigurationSettingsInfo
		{
			get => ContextManager.ConfigurationSettingsInfo;
			set => ContextManager.ConfigurationSettingsInfo = value;
		}

		/// <summary>
		/// Callers through the class see the manager's reference, while the interface member below
		/// returns the base reference unchanged.
		/// </summary>
		public override Reference Reference => ContextManager.Reference;

		Reference ISupportReferenceWithConfigurationSettings.Reference => base.Reference;

		private ReportContextManagerWithConfigurationSettings ContextManager => _contextManager ?? (_contextManager = new ReportContextManagerWithConfigurationSettings(this));

		internal override void ResetConfigurationSettings()
		{
			ContextManager.ResetConfigurationSettings();
		}

		public override void CopyFrom(IReportGenerationContext context)
		{
			base.CopyFrom(context);

			// A source without configuration settings leaves this context's settings info as it
			// was.
			if (context is IReportGenerationContextWithConfigurationSettings settingsContext)
			{
				ConfigurationSettingsInfo = settingsContext.ConfigurationSettingsInfo;
			}
		}
	}
}
