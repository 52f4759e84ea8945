/*
 * Provides the report-template design step of a BOM generator. CustomizeDesign reads the template
 * properties from the byte array, or uses defaults when Deserialize returns null. It then builds
 * the designer data set through the custom helper, binds the designer report's calculated fields,
 * parameters and formatting rules to that data set, and shows the designer modally over the owner
 * window. CreateGeneratorHelper makes the base class use the custom helper, which the Helper
 * property casts back to its own type.
 */
using System;
using System.Data;
using System.Windows.Forms;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting.Bom.UI;
using SelroLia.Reporting.Custom.Design;

namespace SelroLia.Reporting.Custom
{
	public class Generator : DataSetBomGeneratorUI
	{
		#region Static Constructors

		/// <summary>
		/// Runs once per process, before Generator is first used, so these DevExpress-wide settings
		/// are in place before any report layout is loaded.
		/// </summary>
		static Generator()
		{
			DevExpress.XtraReports.Configuration.Settings.Default.AllowCodeDomLayoutDeserialization = true;
			DevExpress.Utils.DeserializationSettings.RegisterTrustedAssembly(typeof(DataSet).Assembly);
			DevExpress.XtraReports.Security.ScriptPermissionManager.GlobalInstance = new DevExpress.XtraReports.Security.ScriptPermissionManager(DevExpress.XtraReports.Security.ExecutionMode.Unrestricted);
		}

		#endregion

		#region Public Properties

		public new SelroLia.Reporting.Custom.GeneratorHelper Helper => base.Helper as SelroLia.Reporting.Custom.GeneratorHelper;

		#endregion

		#region Override Properties

		public override string DefaultReportFileExtension => "prnx";

		#endregion

		#region Overriden Methods

		public override bool CustomizeDesign(ref byte[] data, IReportGenerationContext context, IntPtr owner)
		{
			InitializeProperties(BomTemplateProperties.Deserialize(data) ?? new BomTemplateProperties());

			using (var form = new DesignerForm())
			{
				Helper.CreateDesignerDataSource(Properties, form.DataSet);
				form.Initialize(context.TemplateFilePath);
				Helper.ApplyCalculatedFieldsDataSource(form.Report, form.DataSet);
				Helper.ApplyParametersDataSource(form.Report, form.DataSet);
				Helper.ApplyDataSourceToFormattingRules(form.Report, form.DataSet);
				form.ShowDialog(Control.FromHandle(owner));
			}
			return true;
		}

		protected override DataSetBomGenerator.GeneratorHelper CreateGeneratorHelper()
		{
			return new SelroLia.Reporting.Custom.GeneratorHelper(this);
		}

		#endregion
	}
}
