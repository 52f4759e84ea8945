/*
 * Builds a BOM report in two steps: the base DataSetBomGenerator prepares the data, and then an
 * OutputHelper writes the master table. The helper type is chosen from Properties.BomType. Both
 * Generate and UpdateOutputDocument initialize the API loader before doing any work. Generate
 * always creates a new helper, while an update reuses the helper from an earlier call and creates
 * one only if none exists yet.
 */
using System;
using System.Data;
using System.Windows.Forms;

using SelroLia;
using SelroLia.Model;
using SelroLia.Model.WPF.Graphics2D;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model2D.Resources;
using SelroLia.DOCs.Model.Macros.Common;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting;
using SelroLia.DOCs.Model.Macros.ObjectModel.DirectoryService;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCsFilePreview;
using SelroLia.Reporting.CAD.Output;
using SelroLia.Reporting.CAD.Versions;
using BomObject = SelroLia.Model.Model2D.BOMObject;

namespace SelroLia.Reporting.CAD
{
    public class BomGenerator : DataSetBomGenerator
    {
        /// <summary>
        /// Holds the helper from the latest Generate or update, so a later UpdateOutputDocument on
        /// the same instance can reuse it instead of building a new one.
        /// </summary>
        public OutputHelper OutputHelper { get; private set; }

        public override void Generate(DataTable masterTable, IReportGenerationContext context)
        {
            // Инициализация SelroLia.API состояние после вызова которой доступна приложение SelroLia.Cad (Compass)
            APILoader.Initialize(true, false, true);

            // The base generation runs first, and the output step then reads the same masterTable.
            base.Generate(masterTable, context);
            OutputData(masterTable, context);
        }

        public override String DefaultReportFileExtension
        {
            get { return "grb"; }
        }

        protected override void UpdateOutputDocument(IReportGenerationContext context)
        {
            if (!String.IsNullOrEmpty(context.ReportFilePath))
            {
                // Инициализация SelroLia.API состояние после вызова которой доступна приложение SelroLia.Cad (Compass)
                APILoader.Initialize(true, false, true);

                // Deserialize can return null, for example when the template carries no
                // properties, and the defaults are used in that case.
                BomTemplateProperties properties = BomTemplateProperties.Deserialize(context.TemplateProperties) ?? new BomTemplateProperties();

                // Properties must be initialized before CreateOutputHelper runs, because the
                // helper type is picked from Properties.BomType.
                base.InitializeProperties(properties);

                if (OutputHelper == null)
                {
                    OutputHelper = CreateOutputHelper();
                }

                OutputHelper.UpdateDocument(context);
            }

            // The base update runs on every call, including when ReportFilePath is empty and the
            // helper step above is skipped.
            base.UpdateOutputDocument(context);
        }

        private void OutputData(DataTable masterTable, IReportGenerationContext context)
        {
            // A new helper replaces any earlier one, so Output never runs on a helper left over
            // from a previous update.
            OutputHelper = CreateOutputHelper();
            OutputHelper.Output(masterTable, context);
        }

        /// <summary>
        /// Maps each BomReportType to its helper, and any other value throws NotSupportedException.
        /// GroupFormA and GroupFormABasePosition share OutputHelperGroupA and differ only in the
        /// boolean argument. The method is virtual, so a subclass can supply its own helpers.
        /// </summary>
        protected virtual OutputHelper CreateOutputHelper()
        {
            switch (Properties.BomType)
            {
                case BomReportType.Single:
                    return new OutputHelper(this);
                case BomReportType.GroupFormA:
                    return new OutputHelperGroupA(this, false);
                case BomReportType.GroupFormB:
                    return new OutputHelperGroupB(this);
                case BomReportType.GroupFormV:
                    return new OutputHelperGroupV(this);
                case BomReportType.GroupFormABasePosition:
                    return new OutputHelperGroupA(this, true); // true => Состав с перекрестками
                default: throw new NotSupportedException();
            }
        }
    }
}
