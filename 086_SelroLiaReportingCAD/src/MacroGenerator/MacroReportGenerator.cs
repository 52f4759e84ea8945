/*
 * Generates a report by running user-supplied macro code against a CAD template document, and can
 * later rewrite page numbers across a set of reports. Generate validates the context, gathers the
 * reference objects, copies and opens the template, parses its texts, and runs the compiled macro
 * with those objects and texts. It then writes the macro's database, texts, variables and sketch
 * fragments back into the document and saves it. For a set of reports it records numbering info
 * per file; a later call with UpdateOutputDocument uses that info to fill current-page and
 * total-page fragment variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCsFilePreview;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Reporting;
using SelroLia.Reporting.CAD;
using SelroLia.Reporting.CAD.MacroGenerator.Macros;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;
using Document = SelroLia.Model.Document;
using ReportConfigurationSettingsData = SelroLia.DOCs.Model.References.Reporting.ReportConfigurationSettingsData;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Reporting.CAD.MacroGenerator
{
    public class MacroReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the API
        /// is initialized before any document is opened.
        /// </summary>
        static MacroReportGenerator()
        {
            APILoader.Initialize(true, false, true);
        }

        private CadTemplateParser _templateParser;
        /// <summary>
        /// The parser is created on first access and then reused for every Generate call on this
        /// instance.
        /// </summary>
        protected CadTemplateParser TemplateParser
        {
            get
            {
                if(_templateParser == null)
                {
                    _templateParser = CreateTemplateParser();
                }
                return _templateParser;
            }
        }

        protected CadTemplateParser CreateTemplateParser()
        {
            return new CadTemplateParser();
        }

        /// <summary>
        /// Overridable factory so a derived generator can supply its own macro type; Generate
        /// configures and runs whatever this returns.
        /// </summary>
        protected virtual ReportGenerationBaseMacro CreateMacro()
        {
            return new ReportGenerationBaseMacro();
        }

        /// <summary>
        /// Overridable factory for the object the macro works on; Generate fills its UserDialog and
        /// named parameters after creating it.
        /// </summary>
        protected virtual ReportGenerationBaseMacroContext CreateMacroContext(IEnumerable<DOCs.Model.References.ReferenceObjectWithLink> objects, IEnumerable<TextObject> texts, DocumentObject documentObject)
        {
            return new ReportGenerationBaseMacroContext(objects, texts, documentObject);
        }

        /// <summary>
        /// A ReportGenerationContext already carries its objects and its list is returned as is.
        /// Otherwise the objects are loaded from the reference named by ReferenceId. An unknown or
        /// inactive reference yields an empty list, and Generate turns that into an
        /// ArgumentException.
        /// </summary>
        private List<DOCs.Model.References.ReferenceObjectWithLink> FindReferenceObjects(IReportGenerationContext context)
        {
            var reportContext = context as DOCs.Model.References.Reporting.ReportGenerationContext;
            if (reportContext != null)
            {
                return reportContext.Objects;
            }
            
            var objects = new List<DOCs.Model.References.ReferenceObjectWithLink>();
            var referenceInfo = DOCs.Model.ServerGateway.Connection.ReferenceCatalog.Find(context.ReferenceId);
            if (referenceInfo != null && referenceInfo.ActivityStatus == DOCs.Model.Structure.GroupActivityStatus.Normal)
            {
                var reference = referenceInfo.CreateReference();
                var contextWithConfigurationSettings = context as DOCs.Model.References.Reporting.IReportGenerationContextWithConfigurationSettings;
                // Configuration settings are applied only when the context carries them and the
                // reference's parameter group supports them; they are set before Refresh so the
                // refresh loads data under those settings.
                if (contextWithConfigurationSettings != null && reference.ParameterGroup.SupportsConfigurationSettings)
                {
                    var xml = contextWithConfigurationSettings.ConfigurationSettingsInfo;
                    var configurationSettings = ReportConfigurationSettingsData.Deserialize(DOCs.Model.ServerGateway.Connection, xml);
                    if (configurationSettings != null)
                    {
                        reference.ConfigurationSettings = configurationSettings;
                    }
                }
                reference.Refresh(true);

                // With a parameter-group path the objects come from the collection at that path
                // under the root object; otherwise each requested id is looked up in the reference
                // directly.
                if (!string.IsNullOrEmpty(context.PathToParameterGroup))
                {
                    var root = reference.Find(context.RootObjectId);
                    DOCs.Model.Search.Path.ReferencePath path;
                    // If the root is missing, the path fails to parse or the value is not a
                    // collection, no objects are added and the list stays empty.
                    if (root != null && DOCs.Model.Search.Path.ReferencePath.TryParse(context.PathToParameterGroup, DOCs.Model.ServerGateway.Connection, out path))
                    {
                        var collection = root.GetObjectValue(path, false);
                        if (collection.IsCollection)
                        {
                            var referenceObjectValueCollection = ((DOCs.Model.References.ObjectValueCollection)collection).Values.OfType<DOCs.Model.References.ReferenceObjectValue>();
                            // The result follows the order of ObjectsInfo, and every collection
                            // value whose id matches is added. The parent link is the hierarchy
                            // link whose Guid equals ParentLinkId, or null when the object has no
                            // parents.
                            objects.AddRange(
                                context.ObjectsInfo.SelectMany(o => referenceObjectValueCollection.Where(obj => obj.Object.SystemFields.Id == o.ObjectId).Select(obj => new DOCs.Model.References.ReferenceObjectWithLink(
                                    obj.Object,
                                    obj.Object.Parents != null ? obj.Object.Parents.GetHierarchyLinks().Find(l => ((DOCs.Model.References.DesktopObject)l).Guid == o.ParentLinkId) : null))));
                        }
                    }
                }
                else
                {
                    // Ids that the reference cannot find are dropped by the null filter instead of
                    // ending the whole lookup.
                    objects.AddRange(
                        context.ObjectsInfo.Select(o =>
                        {
                            var obj = reference.Find(o.ObjectId);
                            if (obj != null)
                            {
                                return new DOCs.Model.References.ReferenceObjectWithLink(obj, obj.Parents != null 
                                    ? obj.Parents.GetHierarchyLinks().Find(l => ((DOCs.Model.References.DesktopObject)l).Guid == o.ParentLinkId) 
                                    : null);
                            }
                            return null;
                        }).Where(o => o != null));
                }
            }

            return objects;
        }

        /// <summary>
        /// Copies macro variable values into the document's variables, then hands off to fragment
        /// handling. Names absent from the macro's list, or mapped to an empty string, keep their
        /// template value.
        /// </summary>
        private void UpdateVariables(Document document, SortedList<string, string> variables, List<string> embeddedSketches, string defaultFolder)
        {
            var variableAndPath = new Dictionary<Variable, string>();
            foreach (Variable variable in document.SafeGetVariables())
            {
                string variableValue;
                string value = variables.TryGetValue(variable.Name, out variableValue) ? variableValue : string.Empty;
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }
                VariableHelper.SetValue(variable, value, defaultFolder);
                // Values that are paths to existing files are remembered with their path
                // expression, so fragments bound to that variable can be pointed at the file
                // during sketch insertion.
                if (File.Exists(value))
                {
                    variableAndPath.Add(variable, VariableHelper.GetFilePathExpression(value));
                }
            }
            UpdateFragmentVariables(document, variables, embeddedSketches, variableAndPath);

            foreach (var paragraph in document.SafeGetTexts().OfType<ParagraphText>())
            {
                // Each paragraph text gets a carriage return inserted inside its own
                // BeginEdit/EndEdit bracket.
                paragraph.BeginEdit();
                paragraph.InsertText("\r");
                paragraph.EndEdit();
            }
        }

        /// <summary>
        /// Only fragments whose FilePath is a variable reference are collected: leading and
        /// trailing braces are trimmed and the rest must be a key in the macro's variables.
        /// "{Plan}" is kept when "Plan" is a key.
        /// </summary>
        private void UpdateFragmentVariables(Document document, SortedList<string, string> variables, List<string> embeddedSketches, Dictionary<Variable, string> variableAndPath)
        {
            var sketches = new List<string>();
            foreach (Fragment sketch in document.SafeGetFragments())
            {
                if (variables.ContainsKey(sketch.FilePath.Trim(new[] { '{', '}' })))
                {
                    sketches.Add(sketch.FilePath);
                }
            }

            // This swap and the one after the page loop bracket the sketch insertion. While
            // InsertSketch runs, each matching variable holds its file path expression; the second
            // call swaps the original expressions back.
            ExchangeVariablePath(sketches, variableAndPath);

            // Only sheet pages are counted here, so pageIndex is the sheet's position among
            // sheets, not among all pages.
            var pageIndex = 0;
            foreach (Page page in document.SafeGetPages())
            {
                if (page.PageType == PageType.Sheet)
                {
                    ++pageIndex;
                    // Every collected sketch is offered to every sheet. InsertSketch ignores the
                    // first sheet and sheets beyond the sketch's own page count.
                    sketches.ForEach(s => InsertSketch(s, document, page, pageIndex));

                    foreach (Fragment fragment in document.SafeGetFragments())
                    {
                        if(fragment.Page == page)
                        {
                            // Fragment variables on this sheet take the macro's value of the same
                            // name; missing or empty values leave the template value.
                            foreach(FragmentVariableValue variable in fragment.SafeGetVariables())
                            {
                                string variableValue;
                                string value = variables.TryGetValue(variable.Name, out variableValue) ? variableValue : string.Empty;
                                if(!string.IsNullOrEmpty(value))
                                {
                                    variable.TextValue = value;
                                }
                            }
                        }
                    }
                }
            }

            ExchangeVariablePath(sketches, variableAndPath);

            // Embedded sketches are placed after the variable expressions have been restored.
            embeddedSketches.ForEach(s => InsertEmbeddedSketch(s, document));
        }

        /// <summary>
        /// Second pass for a set of reports: fills the page tags recorded by Generate for this
        /// report file. If no numbering info matches the report path, the file is not opened.
        /// </summary>
        private void UpdateDocumentPageNumbers(ISetOfReportsGenerationContext context)
        {
            var pageNumerationInfo = context.PagesNumerationInfo.FirstOrDefault(o => o.DocumentId == context.ReportFilePath);
            if (pageNumerationInfo == null)
                return;

            Document document = SelroLia.Application.OpenDocument(context.ReportFilePath, false, false);
            document.BeginChanges(GetType().FullName);
            try
            {
                // pageIndex counts every page, sheet or not, but only sheets are written. With a
                // first page number of 10, the sheet that is the third page gets 13.
                int pageIndex = 0;
                int firstPageNumber = context.PagesNumerationInfo.GetFirstPageNumberInDocument(context.ReportFilePath);
                foreach (Page page in document.SafeGetPages())
                {
                    pageIndex++;
                    if (page.PageType == PageType.Sheet)
                    {
                        foreach (Fragment fragment in document.SafeGetFragments())
                        {
                            if (fragment.Page == page)
                            {
                                foreach(FragmentVariableValue variable in fragment.SafeGetVariables())
                                {
                                    // Only the two tag names recorded for this document are
                                    // replaced; other fragment variables are left as they are.
                                    if(variable.Name == pageNumerationInfo.CurrentPageNumberTag)
                                        variable.TextValue = (firstPageNumber + pageIndex).ToString();
                                    else if (variable.Name == pageNumerationInfo.TotalPagesTag)
                                        variable.TextValue = context.TotalPages.ToString();
                                }
                            }
                        }
                    }
                }
                document.EndChanges();
            }
            catch (Exception e)
            {
                // On any failure the change bracket is cancelled and the document closed before
                // the error is rethrown with the original message, so the file is neither saved
                // nor left open.
                document.CancelChanges();
                document.Close();
                throw new InvalidOperationException(string.Format(Strings.Messages.PagesNumerationError, e.Message));
            }
            // Save is attempted only after EndChanges succeeds, and the finally block closes the
            // document even if saving throws.
            try
            {
                document.Save();
            }
            finally
            {
                document.Close();
            }
        }

        /// <summary>
        /// Sheets after the first get a fragment showing the linked sketch's page with the same
        /// index. A three-page sketch on a five-sheet document adds fragments to sheets 2 and 3
        /// only.
        /// </summary>
        private void InsertSketch(string sketchVariable, Document sourceDocument, Page sourceDocumentPage, int pageIndex)
        {
            if (pageIndex > 1)
            {
                var fileLink = new FileLink(sourceDocument, sketchVariable);

                // -1 stands for an unknown count. If opening the sketch throws or returns null,
                // every sheet index exceeds it and nothing is inserted.
                int sketchPageCount = -1;
                try
                {
                    // WARNING
                    // Не использовать для получения кол-ва страниц FragmentVarianles, т.к. он закрывается при закрытии фрагмента
                    var sketchDocument = SelroLia.Application.OpenDocument(fileLink.FullFilePath);
                    if (sketchDocument != null)
                    {
                        sketchPageCount = sketchDocument.SafeGetPageCount();
                        sketchDocument.Close();
                    }                                 
                }
                catch (Exception)
                {
                }
                if (pageIndex > sketchPageCount)
                {
                    return;
                }
                else
                {
                    // The new fragment is placed on the source sheet and then pointed at page
                    // number pageIndex of its own document. If the loop finds no such page, the
                    // fragment keeps the page it was created with.
                    var value = new Fragment(fileLink) { Page = sourceDocumentPage };
                    var fragmentDocument = value.GetFragmentDocument();
                    int index = 0;
                    foreach (Page page in fragmentDocument.SafeGetPages())
                    {
                        if (++index == pageIndex)
                        {
                            value.FragmentDocumentPage = page;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places an embedded sketch on every page of the source document, sheet or not, matching
        /// page to page. The FileLink is disposed when the method returns, including the early
        /// return.
        /// </summary>
        private void InsertEmbeddedSketch(string path, Document sourceDocument)
        {
            using (var fileLink = new FileLink(sourceDocument, path, true))
            {
                int sketchPageCount = -1;
                try
                {
                    // WARNING
                    // Не использовать для получения кол-ва страниц FragmentVarianles, т.к. он закрывается при закрытии фрагмента
                    var sketchDocument = SelroLia.Application.OpenDocument(path);
                    if (sketchDocument != null)
                    {
                        sketchPageCount = sketchDocument.SafeGetPageCount();
                        sketchDocument.Close();
                    }
                }
                catch (Exception)
                {
                }
                // Pages are handled in order, and the first page beyond the sketch's page count
                // ends the whole method. A failed page count of -1 therefore stops at the first
                // page.
                int pageIndex = 0;
                foreach (Page page in sourceDocument.SafeGetPages())
                {
                    ++pageIndex;
                    if (pageIndex > sketchPageCount)
                    {
                        return;
                    }

                    Fragment value = new Fragment(fileLink) { Page = page };
                    Document fragmentDocument = value.GetFragmentDocument();

                    int i = 0;
                    foreach (Page fragmentDocumentPage in fragmentDocument.SafeGetPages())
                    {
                        if (++i == pageIndex)
                        {
                            value.FragmentDocumentPage = fragmentDocumentPage;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps expressions between each sketch's variable and the stored path, so two calls with
        /// the same arguments restore the originals. A variable with expression E and stored path P
        /// holds P after the first call and E again after the second.
        /// </summary>
        private void ExchangeVariablePath(List<string> sketches, Dictionary<Variable, string> variableAndPath)
        {
            foreach (var sketch in sketches)
            {
                // A sketch matches a variable when its FilePath is exactly the variable name in
                // braces. Sketches without a recorded file variable are skipped.
                Variable varible = variableAndPath.Keys.FirstOrDefault(v => ("{" + v.Name + "}") == sketch);
                if (varible != null)
                {
                    var variablePath = varible.Expression;
                    varible.Expression = variableAndPath[varible];
                    variableAndPath[varible] = variablePath;
                }
            }
        }

        public void Generate(IReportGenerationContext context)
        {
            // The program path is recorded on the context before any early return, so even the
            // renumbering pass reports it.
            context.GeneratorProgramFilePath = APILoader.ProgramFilePath;

            Document document = null;
            // The shared handler is cleared so that warnings and errors from an earlier generation
            // are not reported for this one.
            ExceptionHandler.Instance.Clear();
            // A set context that asks for an update only renumbers the already generated file. No
            // macro runs, and the finally block that clears the fragment cache is not reached.
            if (context.UpdateOutputDocument && context is ISetOfReportsGenerationContext)
            {
                UpdateDocumentPageNumbers((ISetOfReportsGenerationContext)context);
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(context.ReportGenerationCode))
                {
                    throw new ArgumentException(Strings.Messages.ReportCodeIsEmpty);
                }
                // Objects are gathered before the template is copied, so a missing code or empty
                // object list fails without creating the report file.
                var referenceObjects = FindReferenceObjects(context);
                if (referenceObjects.Count < 1)
                {
                    throw new ArgumentException(Strings.Messages.ObjectsForReportGettingError);
                }

                context.CopyTemplateFile();
                document = SelroLia.Application.OpenDocument(context.ReportFilePath, false);
                if (document == null)
                {
                    throw new ReportFileOpeningException(context.ReportFilePath);
                }
                // Everything the macro and the output steps change is grouped in one change
                // bracket. The catch handlers cancel it through CancelDocumentChanges if a step
                // fails.
                document.BeginChanges("ReportGenerator");

                // The template texts are parsed before the macro runs, and the same text objects
                // are passed to the macro and later written out with Output.
                var texts = TemplateParser.ParseTemplate(document);

                var macroContext = CreateMacroContext(referenceObjects, texts, new DocumentObject(document));
                var ctx = context as DOCs.Model.References.Reporting.ReportGenerationContext;
                if (ctx != null)
                {
                    macroContext.UserDialog = ctx.UserDialog;
                    if (ctx.SetOfReportsParameters != null)
                    {
                        foreach (var parameter in ctx.SetOfReportsParameters)
                        {
                            // Parameters from a set of reports become named values on the macro
                            // context; a repeated name leaves the last value.
                            macroContext[parameter.Name] = parameter.Value;
                        }
                    }
                }

                var reportGenerationMacro = CreateMacro();
                reportGenerationMacro.DebugMode = context.DebugMode;
                var reportGenerationCode = context.ReportGenerationCode;
                // The namespace rewrite lets macro code written against the Technology object
                // model compile against this generator's object model.
                reportGenerationCode = reportGenerationCode.Replace(
                    "SelroLia.Reporting.Technology.Macros.ObjectModel",
                    "SelroLia.Reporting.CAD.MacroGenerator.ObjectModel");

                reportGenerationMacro.SourceCodes.Add(new DOCs.Model.Macros.SourceCode(reportGenerationCode));
                // Splitting on each newline character with StringSplitOptions.None gives empty
                // pieces between \r and \n; trimming and the length filter drop them and any blank
                // lines.
                foreach (var reference in
                    context.ReportGenerationCodeReferences.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.None)
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0))
                {
                    reportGenerationMacro.References.Add(reference);
                }
                reportGenerationMacro.Run(macroContext);

                // Output order: the macro's database first, then the parsed texts, then variables
                // and sketches; all of it happens inside the change bracket before EndChanges.
                if (macroContext.Database != null)
                {
                    var dataBase = new DataBaseObject(macroContext.Database);
                    dataBase.Output(document);
                }
                foreach (var text in texts)
                {
                    text.Output();
                }
                UpdateVariables(document, macroContext.Variables, macroContext.EmbeddedSketches, context.DefaultFolder);

                document.EndChanges();

                // For a set of reports the file's numbering info is recorded. Tag names default to
                // $currentPage and $totalPagesCount, and the page count is taken after all output.
                // UpdateDocumentPageNumbers reads this info later.
                if (context is ISetOfReportsGenerationContext)
                {
                    var setContext = context as ISetOfReportsGenerationContext;
                    if (setContext.PagesNumerationInfo == null)
                        setContext.PagesNumerationInfo = new PageNumerationInfoCollection();

                    setContext.PagesNumerationInfo.AddNumerationInfo(context.ReportFilePath,
                        String.IsNullOrEmpty(macroContext.CurrentPageVariable) ? "$currentPage" : macroContext.CurrentPageVariable,
                        String.IsNullOrEmpty(macroContext.TotalPageVariable) ? "$totalPagesCount" : macroContext.TotalPageVariable,
                        document.SafeGetPageCount());
                }
                document.Save();
                // Warnings gathered during generation are returned through GenerationErrors
                // without failing the run.
                if (ExceptionHandler.Instance.HasWarnings)
                {
                    context.GenerationErrors = ExceptionHandler.Instance.GetWarningMessageText();
                }
            }
            catch (ReportFileOpeningException e)
            {
                // If the report file could not be opened, document is still null and cancelling
                // does nothing; the exception is then passed on through the handler's
                // ThrowExceptions.
                CancelDocumentChanges(document);

                ExceptionHandler.Instance.AddException(e);
                ExceptionHandler.Instance.ThrowExceptions();
            }
            catch (Exception e)
            {
                // Other failures are recorded as critical exceptions; this method does not rethrow
                // them, and the document is closed unsaved.
                CancelDocumentChanges(document);

                ExceptionHandler.Instance.AddCriticalException(e);
            }
            finally
            {
                // The document is closed and the fragment document cache cleared on both success
                // and failure.
                if (document != null)
                {
                    document.Close();
                }

                FileLinkDocumentCache.Clear();
            }
        }

        /// <summary>
        /// Cancels only when a change bracket is open, so it can be called with a null document or
        /// after EndChanges.
        /// </summary>
        public void CancelDocumentChanges(Document document)
        {
            if (document != null)
            {
                if (document.IsChanging())
                {
                    document.CancelChanges();
                }
            }
        }

        /// <summary>
        /// Template property editing is not offered by this generator; every call throws
        /// NotSupportedException.
        /// </summary>
        public bool EditTemplateProperties(ref byte[] data, IReportGenerationContext context, IWin32Window owner)
        {
            throw new NotSupportedException();
        }

        public string DefaultReportFileExtension
        {
            // The extension is given without a leading dot.
            get { return "grb"; }
        }
    }
}
