/*
 * Produces a technology report by opening the report file as a CAD document and running a named
 * macro inside it. Generate initializes the API loader, records the program path and calls
 * GenerateInternal. GenerateInternal first runs a one-time Initialize, which registers the
 * dependent assemblies and copies the connection parameters into a cross-domain singleton. It then
 * copies the template, passes the first object's ID, opens the document, runs the macro and saves,
 * and it closes the document in a finally block. This generator has no default file extension and
 * does not support editing template properties.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using SelroLia;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Reporting;
using SelroLia.Reporting.Bom;
using TFTechReportGen;
using TFTechReportGen.CTFTechReportData;
using SelroLia.DOCsFilePreview;

namespace SelroLia.Reporting.CAD
{
    public class LegacyTechnologyGenerator : IReportGenerator
    {
        /// <summary>
        /// The macro must exist in the opened document; otherwise the error message lists the
        /// macros that are available.
        /// </summary>
        private static readonly String _macroName = "TFTechReportGen.ReportGeneration.GenerateReport";

        /// <summary>
        /// Kept per instance, so assembly registration and credentials happen only on this
        /// instance's first generation. Later calls keep those first parameters.
        /// </summary>
        private Boolean _initialized = false;

        #region IReportGenerator Members

        public void Generate(IReportGenerationContext context)
        {
            // Инициализация SelroLia.API состояние после вызова которой доступна приложение SelroLia.Cad (Compass)
            APILoader.Initialize(true, false, true);

            context.GeneratorProgramFilePath = APILoader.ProgramFilePath;
            GenerateInternal(context);
        }

        public String DefaultReportFileExtension
        {
            get { return null; }
        }

        public Boolean EditTemplateProperties(ref byte[] data, IReportGenerationContext context, IWin32Window owner)
        {
            throw new NotSupportedException();
        }

        #endregion

        private void Initialize(IReportGenerationContext context)
        {
            if (_initialized)
            {
                return;
            }
            
            /*
             * Если подмакросное окружение TechReport создается в изолированном домене AppDomain,
             * то при выполнении макросов зависимые сборки этого окружения не будут загружены автоматически, 
             * если не указать пути до них.
             * */
            Application.AddMacrosIndirectAssembly(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TFTechRepGen.dll"));
            Application.AddMacrosIndirectAssembly(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SelroLia.DOCs.Model.dll"));

            ConnectionParameters parameters = ConnectionParameters.Deserialize(context.ConnectionParametersData);
            CrossAppDomainSingleton<CTFTechCommonParameters>.Instance.defServer = parameters.Server;
            CrossAppDomainSingleton<CTFTechCommonParameters>.Instance.defUserName = parameters.UserName;
            CrossAppDomainSingleton<CTFTechCommonParameters>.Instance.defPassword = (String)parameters.Password;
            _initialized = true;
        }

        private void GenerateInternal(IReportGenerationContext context)
        {
            Initialize(context);

            // The template copy is made before the document at ReportFilePath is opened.
            context.CopyTemplateFile();

            Document doc = null;
            try
            {                
                // Only the first object is used. An ID of 0 is rejected with NeedSaveProcess, and
                // with no objects at all defTPID keeps its previous value.
                if (context.ObjectsInfo != null && context.ObjectsInfo.Count > 0 && context.ObjectsInfo[0] != null)
                {
                    // Основной сборочный документ
                    if (context.ObjectsInfo[0].ObjectId == 0)
                    {
                        throw new ArgumentException(Messages.NeedSaveProcess);
                    }
                    CrossAppDomainSingleton<CTFTechCommonParameters>.Instance.defTPID = context.ObjectsInfo[0].ObjectId;
                }
                doc = Application.OpenDocument(context.ReportFilePath, false, false);
                
                if (doc.MacroExists(_macroName))
                {
                    doc.RunMacro(_macroName);
                }
                else
                {
                    String availableMacros = String.Join("; ", doc.MacroNames);
                    throw new ArgumentException(String.Format(Messages.MacroNotFoundError, _macroName, availableMacros));
                }

                // Saving happens only after the macro returns without an exception. On failure the
                // finally block still closes the document, but unsaved.
                doc.Save();
            }
            finally
            {
                if (doc != null)
                {
                    doc.Close();
                }
            }
        }
    }
}
