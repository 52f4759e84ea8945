/*
 * Wraps a CAD document for the DOCs file preview and exposes its contents as CAD-neutral info
 * objects: model objects, measures, variables, dimensions, roughness symbols, rich-text tables,
 * and structure elements and their types. The framework gets new instances through the cached
 * creator and opens them via the OpenDocument override. OpenVirtualAssembly instead routes through
 * GetSharedDocument with a FileContext. The opened Document is the shared state: every query
 * except GetCADObject dereferences it without a null check, so a successful open must come first.
 * Most lookups go through FindModelObject, which reads a search string as a topology path, a
 * numeric id or an object name. Structure-element features run only when SupportStructureElements
 * approves the CAD API version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;

using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model3D;
using SelroLia.Model.Model3D.Geometry;
using SelroLia.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// Declares the four file extensions this shared-document implementation is registered under.
    /// </summary>
    [SharedDocumentImplementation(new string[] { ".grb", ".grs", ".grn", ".dwg" })]
    public class SelroLiaSharedDocument : SharedDocument
    {
        // Creator cached for the whole process; built on first request by GetSharedDocumentCreator
        // and reused afterwards.
        static SharedDocumentCreator _sharedDocumentCreator;

        // The attribute marks this as the factory entry point. The creator is built once, but its
        // delegate makes a fresh SelroLiaSharedDocument each time it runs.
        [GetSharedDocumentCreatorMethod]
        public static SharedDocumentCreator GetSharedDocumentCreator()
        {
            if (_sharedDocumentCreator == null)
                _sharedDocumentCreator = new SharedDocumentCreator(() => { return new SelroLiaSharedDocument(); });
            return _sharedDocumentCreator;
        }

        public SelroLiaSharedDocument()
            : base()
        {
        }

        /// <summary>
        /// Объект открытого документа.
        /// </summary>
        public Document Document { get; private set; }

        /// <summary>
        /// Поддерживается ли получение элементов структурного состава.
        /// </summary>
        public bool SupportStructureElements
        {
            get
            {
                // Evaluated on every read. Each check in FindCADObject, GetStructureElements and
                // GetStructureElementTypes rebuilds the version from assembly file metadata
                // through GetVersion.
                return InteractiveCADVersionChecker.SupportStructureElements(GetVersion());
            }
        }

        /// <summary>
        /// Открыть виртуальную сборку.
        /// </summary>
        public static SelroLiaSharedDocument OpenVirtualAssembly(Guid assembly, object context = default(object),
            bool readOnly = true, Guid? linkedInstanceGuid = null)
        {
            // Guid.Empty is rejected before any context is built, so there is no open attempt
            // without an assembly id.
            if (assembly == Guid.Empty)
                throw new ArgumentException(Messages.VirtualAssemblyGuidNotSet);
            // The context carries the assembly id and open flags to GetSharedDocument. A null
            // linkedInstanceGuid is stored as Guid.Empty.
            FileContext fileContext = new FileContext
            {
                VirtualAssembly = assembly,
                Context = context,
                ReadOnly = readOnly,
                LinkedInstanceGuid = linkedInstanceGuid ?? Guid.Empty,
            };
            try
            {
                // The delegate runs the private instance OpenVirtualAssembly on the document
                // GetSharedDocument provides. This path does not go through OpenDocument or its
                // fallbacks.
                return GetSharedDocument<SelroLiaSharedDocument>(fileContext, (SelroLiaSharedDocument s) => s.OpenVirtualAssembly());
            }
            catch (MissingMethodException)// Не реализован метод OpenDocumentFromDOCs в старой версии API CAD
            {
                // Callers therefore see a single NotSupportedException with localized text instead
                // of the lower-level missing-member error.
                throw new NotSupportedException(Texts.CurrentSelroliaCadNotSupportDynamicPreview);
            }
        }

        // Tries the options-based open first. If it throws NotSupportedException,
        // MemberAccessException or TypeLoadException, it falls back to the plain three-argument
        // Application.OpenDocument on FileName. The method never returns false: it returns true or
        // throws.
        protected override bool OpenDocument()
        {
            try
            {
                // If SetRelationProfile itself throws one of the caught types, OpenAsDocument is
                // skipped and the fallback open runs directly.
                SelroLiaCadApiHelper.SetRelationProfile(); // Профиль необходимо настроить до открытия документа.
                OpenAsDocument();
            }
            catch (NotSupportedException)
            {
                // Fallback without OpenDocumentOptions, so none of the import, visibility,
                // cancellation or link-refresh settings apply here.
                Document = Application.OpenDocument(FileName, false, ReadOnly);
            }
            catch (MemberAccessException)
            {
                Document = Application.OpenDocument(FileName, false, ReadOnly);
            }
            catch (TypeLoadException) // Данная ошибка может возникать при вызове функции FileConversionUtility.Open в CheckFileReadOnly
            {
                Document = Application.OpenDocument(FileName, false, ReadOnly);
            }

            // Either branch can leave Document null. The open then fails with a message naming the
            // file rather than reporting success.
            if (Document == null)
                throw new InvalidOperationException(string.Format(Messages.FileOpenExceptionOrCancellation, FileName));

            return true;
        }

        // Reached only through the delegate in the static OpenVirtualAssembly. It sets
        // IsDocumentOpened itself from whether Document was obtained, and has no relation-profile
        // step or fallback.
        private void OpenVirtualAssembly()
        {
            Document = Application.OpenDocumentFromDOCs(VirtualAssembly, GetOpenDocumentOptions());
            IsDocumentOpened = Document != null;
        }

        // Closes only a live document. Any ObjectDisposedException from the check or from Close is
        // swallowed, so closing an already disposed document does nothing.
        protected override void CloseDocument()
        {
            try
            {
                if (Document != null && !Document.IsDisposed)
                    Document.Close();
            }
            catch (ObjectDisposedException) { }
        }

        // An empty or null FileName means the document is a virtual assembly, opened from DOCs by
        // VirtualAssembly id. Otherwise the file path is opened.
        private void OpenAsDocument()
        {
            if (string.IsNullOrEmpty(FileName))
                Document = Application.OpenDocumentFromDOCs(VirtualAssembly, GetOpenDocumentOptions());
            else
                Document = Application.OpenDocument(FileName, GetOpenDocumentOptions());
        }

        // Builds options for an invisible, import-mode open that throws on errors. Each optional
        // setting sits in its own try, so a member missing from the installed API drops only that
        // setting and the remaining options are still returned.
        private OpenDocumentOptions GetOpenDocumentOptions()
        {
            OpenDocumentOptions options = new OpenDocumentOptions()
            {
                // Флаг, указывающий, что необходимо использовать файл при импорте.
                Import = true,
                // Флаг, указывающий, что документ требуется открыть в режиме «только для чтения».
                ReadOnly = this.ReadOnly,
                // Флаг, указывающий, что документ будет открыт в невидимом режиме.
                Visible = false,
                // Флаг, указывающий, что во время выполнения функции будет сгенерировано исключение в случае возникновения ошибки
                ThrowOnError = true,
            };

            try
            {
                // The assignment lives in a separate method because a type missing from an absent
                // library fails when the method using it is JIT-compiled. That failure then
                // surfaces here, inside this try, rather than when GetOpenDocumentOptions itself
                // is compiled.
                InitFileLinkRefreshOptions(options);
            }
            catch (MemberAccessException) { }
            catch (NotSupportedException) { }
            catch (TypeLoadException) { }

            try
            {
                // Kept in its own method for the same reason, so an API without Cancellable only
                // loses cancellation support.
                InitCancellationOptions(options);
            }
            catch (MemberAccessException) { }
            catch (NotSupportedException) { }
            catch (TypeLoadException) { }

            try
            {
                // Any of the three caught exceptions leaves ForceNewObject at its default and the
                // open proceeds.
                options.ForceNewObject = true;
            }
            catch (MemberAccessException) { }
            catch (NotSupportedException) { }
            catch (TypeLoadException) { }

            return options;
        }

        // Any of the three exception types caught in GetOpenDocumentOptions leaves
        // FileLinksRefreshMode at the value OpenDocumentOptions starts with.
        private void InitFileLinkRefreshOptions(OpenDocumentOptions options)
        {
            // Режим обновления попадает в класс, который находится в библиотеке SelroLia.FileConversionModule.
            // Если ее нет, то при обращении к этому полю будет выброшено исключение,
            // которое обрабатывается блоком try/catch в методе GetOpenDocumentOptions, а так
            // мы просто не получим переписку ссылок и перейдем к старому механизму.
            options.FileLinksRefreshMode = Application.FileLinksRefreshMode.IterationNumber;
        }

        // A failure here is absorbed by the caller's try, so the open still works, just without
        // cancellation checks.
        private void InitCancellationOptions(OpenDocumentOptions options)
        {
            // Флаг, указывающий, что во время выполнения функции будет проверяться возможность отменить операцию.
            options.Cancellable = true;
        }

        // * * *

        #region Common

        public override CadMeasure GetMeasure(string[] searchString, string measuredParameter)
        {
            // All search strings are resolved first and measured in one call. A lookup that finds
            // nothing puts null into the array, and that null is passed on as is.
            Measure.Value measureValue = ModelObject.Measure(new ObjectArray(searchString.Select(o => FindModelObject(o))), measuredParameter, null);

            // A null RealValue is reported as Nominal 0. The unit is taken from the measure result
            // as a string.
            CadMeasure measureInfo = new CadMeasure
            {
                Unit = measureValue.Unit.ToString(),
                Nominal = measureValue.RealValue ?? 0,
            };

            return measureInfo;
        }

        // Returns null when the lookup finds nothing. When the API version supports structure
        // elements and the object is an Element, the richer structure info is returned instead of
        // the generic CreateCADObjectInfo result.
        public override CADObjectInfo FindCADObject(string searchString)
        {
            ModelObject modelObject = FindModelObject(searchString);
            if (modelObject != null)
            {
                if (SupportStructureElements)
                {
                    if (modelObject.IsKindOf(ObjectType.Element))
                    {
                        return _createCADStructureElementInfo((Element)modelObject);
                    }
                }
                
                return modelObject.CreateCADObjectInfo();
            }
            return null;
        }

        // Checks forms in a fixed order: a "TOPOL" prefix first, then an unsigned integer id, then
        // an object name. For example, "TOPOL;x;ModelFace;3" goes to topology search, "1234" to
        // SafeGetObjectByID(1234), and "Hole_1" to GetObjectByName.
        internal ModelObject FindModelObject(string searchString)
        {
            ModelObject result = null;

            if (searchString.StartsWith("TOPOL"))
            {
                try
                {
                    // Only MemberAccessException is absorbed here, leaving null. Other exceptions
                    // from FindTopolObject, such as its InvalidOperationException, reach the
                    // caller.
                    result = FindTopolObject(searchString);
                }
                catch (MemberAccessException) { } // Этот метод не имеет реализации для текущей версии API.
            }
            else if (uint.TryParse(searchString, out uint id))
            {
                // A string that parses as uint is always treated as an object id, never as a name.
                result = Document.SafeGetObjectByID(id);
            }
            else
            {
                result = Document.GetObjectByName(searchString);
            }

            return result;
        }

        // Splits into at most four parts, so any further ';' stays inside the last part. For
        // example, "TOPOL;A;ModelEdge;5" gives ["TOPOL","A","ModelEdge","5"]. The second part is
        // resolved recursively through FindModelObject, so it follows the same id-or-name rules.
        internal ModelObject FindTopolObject(string searchString)
        {
            // Структура строки: TOPOL;{guid твердотельного тела IModel3D,в котором он(а) находится}; {Название звена};
            // {значение id, которое входит в структуру Geometry каждого из топологических объектов}.
            string[] searchStringSeparator = searchString.Split(new char[] { ';' }, 4);
            // A string with fewer than four parts returns null rather than throwing.
            if (searchStringSeparator.Length != 4)
                return null;

            // The container must resolve to an Operation with geometry and a solid; anything else
            // yields null.
            Operation operation = FindModelObject(searchStringSeparator[1]) as Operation;
            if (operation == null || operation.Geometry == null || operation.Geometry.Solid == null)
                return null;

            // Collects topology items of the named kind from every ModelBody of the solid. It
            // takes the first whose Identify equals the fourth part, comparing strings exactly.
            ModelTopol topolObject = operation.Geometry.Solid.OfType<ModelBody>().SelectMany((ModelBody o) =>
            {
                return GetTopolObjects(o, searchStringSeparator[2]);
            }).FirstOrDefault(o => o.Identify == searchStringSeparator[3]);

            // Unlike the malformed-string and missing-operation cases, a missing topology item
            // throws instead of returning null.
            if (topolObject == null)
                throw new InvalidOperationException("topolObject is null");

            // The caller gets the item's Reference model object, not the topology item itself.
            return topolObject.Reference;
        }

        // Matches the exact type names in a case-sensitive switch; any other name returns null.
        internal IEnumerable<ModelTopol> GetTopolObjects(ModelBody body, string typeName)
        {
            switch (typeName)
            {
                case "ModelEdge":
                    return body.Edges.OfType<ModelTopol>();

                case "ModelFace":
                    return body.Faces.OfType<ModelTopol>();

                case "ModelLoop":
                    return body.Loops.OfType<ModelTopol>();

                case "ModelVertex":
                    return body.Vertices.OfType<ModelTopol>();
            }

            return null;
        }

        // Returns null when the search string resolves to nothing. Otherwise it reads the property
        // by name, choosing the getter from the declared DataType.
        public override object GetCADObjectPropertyValue(CADObjectInfo cadObjectInfo, CADObjectPropertyInfo cadObjectPropertyInfo)
        {
            ModelObject modelObject = FindModelObject(cadObjectInfo.SearchString);

            if (modelObject != null)
            {
                return GetPropertiesValue(cadObjectPropertyInfo.Name, cadObjectPropertyInfo.DataType, modelObject);
            }

            return null;
        }

        // Fills and returns the same info instance the caller passed in, or returns null when no
        // object is found.
        public override CADObjectPropertyInfo GetCADObjectPropertyValueWithUnit(CADObjectInfo cadObjectInfo, CADObjectPropertyInfo cadObjectPropertyInfo)
        {
            ModelObject modelObject = FindModelObject(cadObjectInfo.SearchString);

            if (modelObject != null)
            {
                return GetPropertiesValueWithUnit(cadObjectPropertyInfo, modelObject);
            }

            return null;
        }

        // Mutates the argument in place. Real properties also carry their unit. A null
        // RealProperty, or a null unit, leaves Value or MeasureUnit null. Every DataType other
        // than Integer and Real is read as text.
        private CADObjectPropertyInfo GetPropertiesValueWithUnit(CADObjectPropertyInfo cadObjectPropertyInfo, ModelObject modelObject)
        {
            if (cadObjectPropertyInfo.DataType == CADObjectPropertiesTypes.Integer)
            {
                cadObjectPropertyInfo.Value = modelObject.GetIntProperty(cadObjectPropertyInfo.Name);
            }
            else if (cadObjectPropertyInfo.DataType == CADObjectPropertiesTypes.Real)
            {
                RealProperty dimension = modelObject.GetRealPropertyWithUnit(cadObjectPropertyInfo.Name);
                cadObjectPropertyInfo.MeasureUnit = dimension?.Unit?.ToString();
                cadObjectPropertyInfo.Value = dimension?.Value;
            }
            else // .TextType
            {
                cadObjectPropertyInfo.Value = modelObject.GetTextProperty(cadObjectPropertyInfo.Name);
            }

            return cadObjectPropertyInfo;
        }
        
        // Same branching as GetPropertiesValueWithUnit but without the unit. Any type other than
        // Integer or Real falls through to the text getter.
        private object GetPropertiesValue(string propertyName, CADObjectPropertiesTypes type, ModelObject modelObject)
        {
            if (type == CADObjectPropertiesTypes.Integer)
            {
                return modelObject.GetIntProperty(propertyName);
            }
            else if (type == CADObjectPropertiesTypes.Real)
            {
                return modelObject.GetRealProperty(propertyName);
            }
            else // .TextType
            {
                return modelObject.GetTextProperty(propertyName);
            }
        }
        
        // Builds the version from the product version fields of the file holding the ModelObject
        // assembly, which is the installed CAD API rather than anything stored in the document.
        // For example, product parts 5,1,20,3 give Version 5.1.20.3.
        public static InteractiveCADVersionInfo GetVer()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(typeof(ModelObject).Assembly.Location);
            return new InteractiveCADVersionInfo(InteractiveCADs.SelroLiaCAD,
                new Version(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart, info.ProductPrivatePart));
        }

        // Instance entry point; it gives the same result for every document, since it only reads
        // the loaded assembly.
        public override InteractiveCADVersionInfo GetVersion()
        {
            return GetVer();
        }

        // Variables whose name is null, empty or whitespace are skipped. The rest are converted in
        // the order SafeGetVariables returns them.
        public override CADVar[] GetVariables()
        {
            List<CADVar> result = new List<CADVar>();

            foreach (Variable variable in Document.SafeGetVariables())
            {
                if (!string.IsNullOrWhiteSpace(variable.Name))
                {
                    CADVar modelVariable = _createCADVariable(variable);
                    result.Add(modelVariable);
                }
            }

            return result.ToArray();
        }

        // Returns null for a null variable, which covers an element value without an attached
        // variable. Only the field matching IsText carries data: text variables get RealValue 0,
        // numeric ones get an empty TextValue.
        private CADVar _createCADVariable(Variable modelVariable)
        {
            if (modelVariable == null)
            {
                return null;
            }

            var variable = new CADVar();

            variable.Name = modelVariable.Name;
            variable.Expression = modelVariable.Expression;

            if (modelVariable.IsText)
            {
                variable.TextValue = modelVariable.TextValue;
                variable.RealValue = 0;
            }
            else
            {
                variable.TextValue = string.Empty;
                variable.RealValue = modelVariable.RealValue;
            }

            variable.IsText = modelVariable.IsText;
            variable.Comment = modelVariable.Comment;
            variable.IsExternal = modelVariable.External;
            variable.IsHidden = modelVariable.Hidden;

            return variable;
        }

        #endregion

        #region GetDimension

        // Returns null when nothing is found or the object is not a Dimension. A Dimension that
        // yields no CAD object throws instead.
        public override CADDim GetDimension(string searchString)
        {
            Dimension modelDim = FindModelObject(searchString) as Dimension;
            if (modelDim == null)
            {
                return null;
            }

            CADObject cadObject = modelDim.GetSelroLiaCadObject();
            if (cadObject == null)
            {
                throw new InvalidOperationException("cadDim is null");
            }

            // Extra dimension properties are copied onto the CAD object before the cast to CADDim.
            cadObject.SetAdditionalProperties(modelDim);

            return (CADDim)cadObject;
        }

        #endregion

        #region GetRoughness

        // Same pattern as GetDimension: null when the object is not a RoughnessSymbol, an
        // exception when no CAD object is produced.
        public override CADRoughness GetRoughness(string searchString)
        {
            RoughnessSymbol symbol = FindModelObject(searchString) as RoughnessSymbol;
            if (symbol == null)
            {
                return null;
            }

            var cadObject = symbol.GetSelroLiaCadObject();
            if (cadObject == null)
            {
                throw new InvalidOperationException("cadRoughness is null");
            }

            // Extra properties come from the roughness symbol before the cast to CADRoughness.
            cadObject.SetAdditionalProperties(symbol);

            return (CADRoughness)cadObject;
        }

        #endregion

        #region GetCADObject

        // The only query that tolerates an unopened document, returning null instead of
        // dereferencing Document.
        public override CADObject GetCADObject(string searchString)
        {
            if (Document == null)
            {
                return null;
            }

            ModelObject modelObject = FindModelObject(searchString);
            if (modelObject == null)
            {
                return null;
            }

            return modelObject.GetSelroLiaCadObject();
        }

        #endregion

        #region GetTable

        // When the lookup finds nothing, the static overload receives null and returns null,
        // because the RichText cast fails.
        public override DataTable GetTable(CADObjectInfo cadObjectInfo)
        {
            return GetTable(FindModelObject(cadObjectInfo.SearchString));
        }

        // Reads the first table of a rich text into a string-typed DataTable with columns named
        // "1" to "N". All work runs inside a change block that is always cancelled and an edit
        // session that is always ended, so the cell selections made here are rolled back. EndEdit
        // runs before CancelChanges because the finally blocks are nested.
        public static DataTable GetTable(ModelObject modelObject)
        {
            var richText = modelObject as RichText;

            if (richText == null)
            {
                return null;
            }

            // Needs the object's Document; the change block is opened before the edit session and
            // closed after it.
            modelObject.Document.BeginChanges("GetTable");
            try
            {
                richText.BeginEdit();
                try
                {
                    // No table gives null; both finally blocks still end the edit and cancel the
                    // changes.
                    Table? cell = richText.GetFirstTable();
                    if (!cell.HasValue)
                    {
                        return null;
                    }

                    DataTable tableText = new DataTable("TextTable");

                    // Column names are 1-based strings, while cells are filled below by 0-based
                    // column index.
                    for (int i = 1; i <= cell.Value.ColumnCount; i++)
                    {
                        tableText.Columns.Add(new DataColumn(i.ToString(), typeof(string)));
                    }

                    // Проходимся по строкам.
                    for (int row = 0; row < cell.Value.RowCount; row++)
                    {
                        DataRow currentRow = tableText.Rows.Add();
                        // Проходимся по ячейкам.
                        for (int col = 0; col < cell.Value.ColumnCount; col++)
                        {
                            // Cell index is row-major. For example, with 3 columns, row 2 and
                            // column 1 give 3*2+1 = 7.
                            uint currentCellIndex = (uint)(cell.Value.ColumnCount * row + col);
                            // Start and end are both the same index, so exactly one cell is
                            // selected before its text is read.
                            cell.Value.SetSelection(currentCellIndex, currentCellIndex);
                            // Выделяем каждую ячейку для вызова GetSelectedText().
                            currentRow[col] = richText.GetSelectedText();
                        }
                    }

                    // Marks every added row Unchanged, so consumers see no pending row additions.
                    tableText.AcceptChanges();

                    return tableText;
                }
                finally
                {
                    richText.EndEdit();
                }
            }
            finally
            {
                // Always cancels, including after a normal return, so reading the table leaves no
                // changes in the document.
                modelObject.Document.CancelChanges();
            }
        }

        // Only opens and ends an edit session; unlike GetTable, it opens no change block.
        public static bool HasTable(ModelObject modelObject)
        {
            var richText = modelObject as RichText;
            if (richText == null)
            {
                return false;
            }

            richText.BeginEdit();

            try
            {
                Table? cell = richText.GetFirstTable();

                return cell.HasValue;
            }
            finally
            {
                richText.EndEdit();
            }
        }

        #endregion

        #region GetStructureElements

        // Returns an empty array, not null and not an exception, when the API version lacks
        // structure elements.
        public override CADStructureElementInfo[] GetStructureElements(string[] structureElementTypes)
        {
            List<CADStructureElementInfo> cadElementsList = new List<CADStructureElementInfo>();

            if (SupportStructureElements)
            {
                cadElementsList = _getStructureElements(structureElementTypes);
            }

            return cadElementsList.ToArray();
        }

        // A null or empty filter keeps every element. Otherwise an element is kept once if its
        // type IsSubtypeOf any listed name, and checking stops at the first match. For example,
        // with filter ["A","B"] and a type that is a subtype only of "B", the element is kept
        // once.
        private List<CADStructureElementInfo> _getStructureElements(string[] structureElementTypes)
        {
            Document document = Document;
            List<CADStructureElementInfo> cadElementsList = new List<CADStructureElementInfo>();

            foreach (var element in document.StructureElements.GetElements())
            {
                bool isNeedFind = false;
                // Если массив со свойствами пуст - проходим по всем элементам структурного состава, в противном случае проверяем
                // каждый из элементов структурного состава на соответствие переданному условию.
                if ((structureElementTypes != null) && (structureElementTypes.Length > 0))
                {
                    foreach (string i in structureElementTypes)
                    {
                        if (element.ElementType.IsSubtypeOf(i))
                        {
                            isNeedFind = true;
                            break;
                        }
                    }
                }
                else
                {
                    isNeedFind = true;
                }

                if (isNeedFind)
                {
                    CADStructureElementInfo cadElement = _createCADStructureElementInfo(element);
                    cadElementsList.Add(cadElement);
                }
            }

            return cadElementsList;
        }

        // Builds the element's type info, including its parent chain, then the element's own
        // parameter values, then its linked objects. The type info's parameter list already
        // excludes the name, description and icon parameters and parameters without a system name
        // or value.
        private CADStructureElementInfo _createCADStructureElementInfo(Element element)
        {
            CADStructureElementTypeInfo elementTypeInfo = _createCADStructuredElementTypeInfo(element.ElementType);

            // The search string is the ObjectId in uppercase hex without padding. For example,
            // ObjectId 255 gives "0xFF".
            var modelInfo = new CADStructureElementInfo(
                elementTypeInfo,
                $"0x{element.ObjectId:X}",
                element.UID,
                FileName,
                element.DisplayName,
                element.Name,
                element.ObjectId,
                element.CreatePropertiesInfoCollection());

            modelInfo.Visible = element.Visible;

            CADElementValueCollection valueCollection = new CADElementValueCollection();

            // Walks the parameters collected for the type and reads the element's own value by
            // SystemName. Parameters for which the element returns no value are left out.
            foreach (CADElementTypeValue i in elementTypeInfo.TypeValueCollection)
            {
                // Выбираем элементы, у которых определены параметры.
                if ((i.ParameterInfo != null) && (!string.IsNullOrEmpty(i.ParameterInfo.SystemName)))
                {
                    ElementValue value = element[i.ParameterInfo.SystemName];

                    if (value != null)
                    {
                        CADElementValue modelValue = new CADElementValue(i.ParameterInfo);

                        // A value with no attached variable gets a null AttachedVariable through
                        // _createCADVariable.
                        modelValue.AttachedVariable = _createCADVariable(value.AttachedVariable);
                        modelValue.ValueAsObject = value.AsObject;
                        modelValue.ValueAsString = value.AsString;

                        // A non-empty ReferenceTypeID marks an enum parameter. Its selected value
                        // is wrapped with its own parameter info, and only when one is set.
                        if (i.ParameterInfo.ReferenceTypeID != Guid.Empty)
                        {
                            if (value.AsEnumValue != null)
                            {
                                CADElementTypeValue enumValue = new CADElementTypeValue(_createCADStructureParameterInfo(value.AsEnumValue.GetParameterInfo()));
                                enumValue.DefaultValueAsObject = value.AsEnumValue.AsObject;
                                enumValue.DefaultValueAsString = value.AsEnumValue.AsString;
                                modelValue.EnumValue = enumValue;
                            }
                        }

                        valueCollection.Add(modelValue);
                    }
                }
            }

            modelInfo.ValueCollection = valueCollection;

            CADLinkedObjectInfoCollection collection = new CADLinkedObjectInfoCollection();

            // Each linked object is converted in turn; a null entry becomes an empty info object.
            foreach (LinkedObjectInfo i in element.GetLinkedObjects())
            {
                CADLinkedObjectInfo linkedObjectInfo = _createCADLinkedObjectInfo(i);
                collection.Add(linkedObjectInfo);
            }

            modelInfo.LinkedObjectInfoCollection = collection;

            return modelInfo;
        }

        // Builds type info recursively: each call also builds the ParentType's info, so a chain of
        // three types yields three nested objects. Nothing is cached, so the parents are rebuilt
        // for every element and every type that shares them.
        private CADStructureElementTypeInfo _createCADStructuredElementTypeInfo(ElementType elementType)
        {
            CADStructureElementTypeInfo modelInfo = new CADStructureElementTypeInfo(
                FileName,
                $"0x{elementType.ObjectId:X}",
                elementType.DisplayName,
                elementType.Name,
                elementType.ObjectId,
                elementType.CreatePropertiesInfoCollection());

            modelInfo.IsEnum = elementType.IsEnum;
            modelInfo.SystemName = elementType.SystemName;
            modelInfo.UID = elementType.UID;
            modelInfo.IsAbstract = elementType.IsAbstract;
            // A root type, with no ParentType, gets an empty parent system name.
            modelInfo.SystemParentName = elementType.ParentType != null ? elementType.ParentType.SystemName : string.Empty;

            CADElementTypeValueCollection valueCollection = new CADElementTypeValueCollection();

            foreach (ParameterInfo i in elementType.GetParameters(true))
            {
                if (i != null)
                {
                    // Получаем все служебные параметры.
                    if (i.ID == CADStructureElementTypeInfo.NameGuid)
                    {
                        modelInfo.Name = elementType[i.ID].AsString;
                    }
                    else if (i.ID == CADStructureElementTypeInfo.DescriptionGuid)
                    {
                        modelInfo.Description = elementType[i.ID].AsString;
                    }
                    else if (i.ID == CADStructureElementTypeInfo.IconGuid)
                    {
                        modelInfo.Icon = elementType[i.ID].AsString ?? string.Empty;
                    }
                    else
                    {
                        // Выбираем элементы, у которых определены параметры и значения.
                        if ((!string.IsNullOrEmpty(i.SystemName)) && (elementType.GetValue(i.SystemName) != null))
                        {
                            CADElementTypeValue value = new CADElementTypeValue(_createCADStructureParameterInfo(i));

                            value.DefaultValueAsObject = elementType[i.SystemName].AsObject;
                            value.DefaultValueAsString = elementType[i.SystemName].AsString;

                            // Для перечислений находим значения.
                            if (i.ReferenceTypeID != Guid.Empty)
                            {
                                TypeValue defaultValue = elementType[i.SystemName].AsEnumValue;

                                if (defaultValue != null)
                                {
                                    CADElementTypeValue defaultEnumValue = new CADElementTypeValue(_createCADStructureParameterInfo(defaultValue.GetParameterInfo()));
                                    defaultEnumValue.DefaultValueAsObject = defaultValue.AsObject;
                                    defaultEnumValue.DefaultValueAsString = defaultValue.AsString;
                                    value.DefaultEnumValue = defaultEnumValue;
                                }
                            }

                            valueCollection.Add(value);
                        }
                    }
                }
            }

            modelInfo.TypeValueCollection = valueCollection;

            CADMethodInfoCollection methodsCollection = new CADMethodInfoCollection();

            // Every method the type returns is converted without filtering.
            foreach (MethodInfo i in elementType.GetMethods(true))
            {
                CADMethodInfo methodInfo = _createCADStructureMethodInfo(i);
                methodsCollection.Add(methodInfo);
            }

            modelInfo.MethodInfoCollection = methodsCollection;

            // Recursion stops at the first type whose ParentType is null.
            if (elementType.ParentType != null)
            {
                modelInfo.ParentElementType = _createCADStructuredElementTypeInfo(elementType.ParentType);
            }

            return modelInfo;
        }

        #region Cad Helper Methods

        // Field-by-field copy into the CAD-neutral method info.
        private CADMethodInfo _createCADStructureMethodInfo(MethodInfo methodInfo)
        {
            return new CADMethodInfo()
            {
                DisplayName = methodInfo.DisplayName,
                ID = methodInfo.ID,
                IsAuxiliary = methodInfo.IsAuxiliary,
                IsStatic = methodInfo.IsStatic,
                SystemName = methodInfo.SystemName
            };
        }

        // A null parameter yields a default-constructed info object instead of null.
        private CADParameterInfo _createCADStructureParameterInfo(ParameterInfo parameterInfo)
        {
            CADParameterInfo modelInfo = new CADParameterInfo();
            if (parameterInfo != null)
            {
                modelInfo.DisplayName = parameterInfo.DisplayName;
                modelInfo.ID = parameterInfo.ID;
                modelInfo.IsAuxiliary = parameterInfo.IsAuxiliary;
                modelInfo.IsStatic = parameterInfo.IsStatic;
                modelInfo.ReferenceTypeID = parameterInfo.ReferenceTypeID;
                modelInfo.SystemName = parameterInfo.SystemName;
            }
            return modelInfo;
        }

        // A null input returns an empty info with a null descriptor and no linked-object data.
        private CADLinkedObjectInfo _createCADLinkedObjectInfo(LinkedObjectInfo linkedObjectInfo)
        {
            CADLinkedObjectInfo newLinkedObjectInfo = new CADLinkedObjectInfo();

            if (linkedObjectInfo != null)
            {
                CADLinkDescriptorInfo modelLinkDescriptor = null;

                if (linkedObjectInfo.LinkDescriptor != null)
                {
                    modelLinkDescriptor = new CADLinkDescriptorInfo(
                        FileName,
                        $"0x{linkedObjectInfo.LinkDescriptor.ObjectId:X}",
                        linkedObjectInfo.LinkDescriptor.DisplayName,
                        linkedObjectInfo.LinkDescriptor.Name,
                        linkedObjectInfo.LinkDescriptor.ObjectId,
                        linkedObjectInfo.LinkDescriptor.CreatePropertiesInfoCollection());

                    modelLinkDescriptor.LinkBackName = linkedObjectInfo.LinkDescriptor.LinkBackName;
                    modelLinkDescriptor.LinkName = linkedObjectInfo.LinkDescriptor.LinkName;
                    modelLinkDescriptor.LinkSystemName = linkedObjectInfo.LinkDescriptor.SystemName;
                    modelLinkDescriptor.UID = linkedObjectInfo.LinkDescriptor.UID;
                    modelLinkDescriptor.Visible = linkedObjectInfo.LinkDescriptor.Visible;
                }

                newLinkedObjectInfo.LinkDescriptor = modelLinkDescriptor;

                if (linkedObjectInfo.LinkedObject != null)
                {
                    // Uses the same uppercase hex form as element search strings.
                    newLinkedObjectInfo.LinkedObjectSearchString = $"0x{linkedObjectInfo.LinkedObject.ObjectId:X}";
                    // Only linked Elements report a type system name; other objects get an empty
                    // string.
                    newLinkedObjectInfo.LinkedObjectTypeSystemName = linkedObjectInfo.LinkedObject.IsKindOf(ObjectType.Element)
                        ? ((Element)linkedObjectInfo.LinkedObject).ElementType.SystemName
                        : string.Empty;

                    // Maps the group type by enum member name, case-sensitively. Names absent from
                    // CADObjectTypes leave LinkedObjectGroupType at its default.
                    if (Enum.TryParse(linkedObjectInfo.LinkedObject.GroupType.ToString(), out CADObjectTypes objectType))
                    {
                        newLinkedObjectInfo.LinkedObjectGroupType = objectType;
                    }
                }
            }

            return newLinkedObjectInfo;
        }

        #endregion

        #endregion

        #region GetStructureElementTypes

        // Returns an empty array when the API version lacks structure elements.
        public override CADStructureElementTypeInfo[] GetStructureElementTypes()
        {
            List<CADStructureElementTypeInfo> cadElementTypeList = new List<CADStructureElementTypeInfo>();

            if (SupportStructureElements)
            {
                cadElementTypeList = _getStructureElementTypes();
            }

            return cadElementTypeList.ToArray();
        }

        // One info per document type. Each type's info again contains its full parent chain, so
        // shared parents appear once per descendant.
        private List<CADStructureElementTypeInfo> _getStructureElementTypes()
        {
            List<CADStructureElementTypeInfo> cadElementTypeList = new List<CADStructureElementTypeInfo>();

            foreach (ElementType i in Document.StructureElements.GetTypes())
            {
                CADStructureElementTypeInfo cadElementType = _createCADStructuredElementTypeInfo(i);

                cadElementTypeList.Add(cadElementType);
            }

            return cadElementTypeList;
        }

        #endregion
    }
}
