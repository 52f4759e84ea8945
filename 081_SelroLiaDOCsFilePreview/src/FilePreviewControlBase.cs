/*
 * Previews CAD documents inside a Windows Forms control. ShowFile builds a file context, closes
 * the previous shared document and opens the new one, and ShowDocument then binds that document to
 * an inner CAD control that a derived class supplies on first use. LastContext, CadDocument and
 * CadControl form the shared state; CloseDocument and disposal clear it. ShowStepText turns an XML
 * text description into a temporary drawing and previews it through ShowFile, while
 * ShowFileWithParameters rewrites variables after loading. A selection session hooks the inner
 * control's mouse events, picks objects through a type filter and reports changes through
 * SelectedObjectChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCs.Model.Model2D;
using SelroLia.DocsFilePreview.MultiD.Model.Converters;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model3D;

namespace SelroLia.DOCsFilePreview {
	/// <summary>
	/// Derived classes provide the concrete inner control through CreateCadControl and the edit
	/// switch through TrySetCanEditDocuments; document lifetime, printing, saving and selection are
	/// handled here.
	/// </summary>
	public abstract class FilePreviewControlBase : System.Windows.Forms.Control, ITFlexCadFilePreview, IFilePreviewControl, ISupportPrint, IInteractiveCADControl, IQueryFilePreviewControl {
		/// <summary>
		/// Set by ShowFile and cleared by CloseDocument; CloseDocument and the Document property
		/// look the shared document up by this value.
		/// </summary>
		protected SelroLiaFileContext LastContext;

		public IFilePreviewDragDrop DragDropInterface;
		/// <summary>
		/// Reset to null by CloseDocument, so ShowFileWithParameters can test it to learn whether
		/// the preceding ShowFile produced a document.
		/// </summary>
		protected SelroLia.Model.Document CadDocument;
		protected Control CadControl;

		/// <summary>
		/// Created only when ShowDocument builds a new inner control, and ObjectChangeInterface
		/// reads and writes through it, so that property needs a document to have been shown first.
		/// </summary>
		DocsFilePreviewHelper _helper;

		public IFilePreviewObjectChange ObjectChangeInterface {
			get {
				return _helper.ObjectChangeInterface;
			}
			set {
				_helper.ObjectChangeInterface = value;
			}
		}

		public Control InternalControl {
			get {
				return CadControl;
			}
		}

		/// <summary>
		/// Changed only through IInteractiveCADControl.SetCADSelection; while it is false,
		/// RaiseSelectionChangedEvent raises nothing.
		/// </summary>
		protected bool IsCadSelectionEnable { get; private set; }

		/// <summary>
		/// The list is created here, so SelectedObject and SelectedObjects never meet a null list,
		/// and printing starts enabled; drag events go to DragDropInterface.
		/// </summary>
		protected FilePreviewControlBase() {
			AllowDrop = true;
			this.DragDrop += Control_DragDrop;
			this.DragEnter += Control_DragEnter;

			_selectedObjects = new List<CADObjectInfo>();
			_enablePrint = true;
		}

		/// <summary>
		/// Destroys the handle associated with the control.
		/// </summary>
		protected override void DestroyHandle() {
			base.DestroyHandle();

			// The inner control and the document are released after the base handle, so the next
			// ShowFile on a recreated handle builds a new control and opens the document again.
			DestroyInnerControl();
			SafeCloseDocument();
		}

		private void DestroyInnerControl() {
			if (CadControl != null) {
				CadControl.Dispose();
				CadControl = null;
			}
		}

		protected void CloseDocument() {
			if (LastContext == null)
				return;

			try {
				// The finally block clears the context and the document even when closing throws,
				// so a later ShowFile does not try to close the same document a second time.
				SharedDocument.CloseDocument(SharedDocument.FindDocumentByContext(LastContext));
			} finally {
				LastContext = null;
				CadDocument = null;
			}
		}

		/// <summary>
		///  Releases the unmanaged resources used by the Control, and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			// The document is closed on both the disposing and the finalizer path, while the inner
			// control and the selection filter are released only when disposing is true.
			SafeCloseDocument();

			if (disposing) {
				DestroyInnerControl();

				try {
					DisposeSelectionFilter();
				} catch {
					// Это просто ужас какой-то. Данный код, не трогая тфлексовские библиотеки, пытается вызвать код,
					// который никогда не должен был существовать.
				}
			}

			base.Dispose(disposing);
		}

		// При закрытии главного окна SelroLiaSharedDocument уже успевает освободить все внутренние ресурсы, поэтому ловим исключения
		void DisposeSelectionFilter() {
			SelectionFilter?.Dispose();
		}

		void SafeCloseDocument() {
			if (LastContext != null) {
				CloseDocument();
			}
		}

		/// <summary>
		/// Присоединяет хелпер к текущему контролу.
		/// </summary>
		private void AttachHelper() {
			// ShowDocument calls this only right after it creates a new inner control, so each
			// inner control gets its own helper.
			_helper = new DocsFilePreviewHelper(this);
		}

		/// <summary>
		/// The XML is parsed before anything is created, so malformed input throws without touching
		/// the preview. A new document is saved to temp.grb in the temp folder, filled inside one
		/// change block, saved again and closed, and only then opened through ShowFile. Every call
		/// writes to that same path.
		/// </summary>
		public void ShowStepText(string xmlString) {
			SelroLia.Model.Document createdDoc = null;
			string outputDocFilePath = null;
			var doc = new XmlDocument();
			doc.LoadXml(xmlString);
			XmlElement root = doc.DocumentElement;

			createdDoc = DocumentCreator.CreateNewDocument();
			outputDocFilePath = Path.Combine(Path.GetTempPath(), "temp.grb");
			createdDoc.SaveAs(outputDocFilePath);
			try {

				// The text object is anchored at (100, 100) and filled between BeginEdit and
				// EndEdit; left justification is applied after all fragments are in place.
				createdDoc.BeginChanges("DocumentWithRichText");
				var richText = new MultilineText(createdDoc);
				richText.X = 100;
				richText.Y = 100;
				richText.BeginEdit();
				CreateTextRecursive(root, richText);

				var format = richText.ParagraphFormat;
				format.HorJustification = ParaFormat.Just.Left;
				richText.ParagraphFormat = format;

				richText.EndEdit();
			} finally {
				// EndChanges, Save and Close run even when building the text throws, so the
				// document is released before the exception propagates, and in that case no
				// preview is shown. Dispose is called only if Close has not already disposed the
				// document.
				createdDoc.EndChanges();

				createdDoc.Save();
				createdDoc.Close();
				if (!createdDoc.IsDisposed) {
					createdDoc.Dispose();
				}
			}

			ShowFile(outputDocFilePath, null);
		}

		/// <summary>
		/// Visits only element children and dispatches on their xsi:type attribute. Fragment
		/// elements and elements of any other type recurse, so the text is emitted depth first in
		/// document order, and an element's own Value text comes before its children.
		/// </summary>
		private void CreateTextRecursive(XmlElement root, MultilineText richText) {
			foreach (var node in root.ChildNodes.OfType<XmlElement>()) {
				// Обработка предельных отклонений
				if (node.GetAttribute("xsi:type") == "SpecialTableTextObject") {
					// Only the first Columns element is read. Each of its child texts becomes one
					// limits symbol with that text as its datum, at font size 2.8 and raised by 2
					// on Y. The standalone object is deleted right after insertion, so the symbol
					// remains only inside the text.
					var columns = node.GetElementsByTagName("Columns").OfType<XmlElement>().FirstOrDefault();
					if (columns != null) {
						var pretexts = columns.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray();
						var height = 2.8;
						foreach (var pretext in pretexts) {
							var formlimits = new FormlimitsBase(richText.Document) {
								Datum = pretext
							};
							formlimits.FontStyle.FontName = "T-FLEX Type TU";
							formlimits.FontStyle.Size = height;
							formlimits.SetPoint(formlimits.X, formlimits.Y.Value + 2);
							richText.InsertFormLimitsSymbol(formlimits);
							richText.Document.DeleteObjects(new ObjectArray(formlimits), new DeleteOptions());
						}
					}
				} else if (node.GetAttribute("xsi:type") == "TextFragmentObject") {
					CreateTextRecursive(node, richText);
				} else if (node.GetAttribute("xsi:type") == "ImageTextObject") {
					// The Value attribute must hold Base64 data, otherwise Convert throws. The
					// bytes go to a temporary path with a png extension, and that file is linked
					// into the text through a FileLink that is disposed after insertion.
					var byteStrData = node.Attributes["Value"].Value;
					var bytes = Convert.FromBase64String(byteStrData);
					var extension = node.GetAttribute("Extension");
					var path = Path.ChangeExtension(Path.GetTempFileName(), "png");
					using (var stream = new FileStream(path, FileMode.Create)) {
						stream.Write(bytes, 0, bytes.Length);
					}
					using (var imagelink = new FileLink(richText.Document, path)) {
						richText.InsertImage(imagelink);
					}
				} else if (node.GetAttribute("xsi:type") == "TableTextObject") {
					// Value holds a markup table. Columns are counted on the first tr only, while
					// every td is collected row by row. For example, two rows of three cells give
					// cols 3 and rows 2, and the six texts go to cell indices 0 to 5 in order.
					var attrValue = node.Attributes["Value"];
					var tableDoc = new XmlDocument();
					tableDoc.LoadXml(attrValue.Value);
					var rows = 0;
					var texts = new List<string>();
					var isFirst = false;
					var cols = 0;
					foreach (var item in tableDoc.GetElementsByTagName("tr").OfType<XmlElement>()) {
						rows++;
						foreach (var child in item.GetElementsByTagName("td").OfType<XmlElement>()) {
							if (!isFirst)
								cols++;
							texts.Add(child.InnerText);
						}
						isFirst = true;
					}
					// The table is created between two paragraph breaks, and cell text is placed
					// by flat index with the second argument fixed at 0.
					var tableSettings = new Table.CreationSettings((uint)cols, (uint)rows);
					richText.InsertParagraph();
					var table = richText.CreateTable(tableSettings);
					richText.InsertParagraph();
					for (int i = 0; i < cols * rows; i++) {
						table.InsertText((uint)i, 0, texts[i]);
					}
				} else {
					// For any other element type, a missing Value attribute only recurses;
					// otherwise its text is inserted first and its children follow.
					var attr = node.Attributes["Value"];
					if (attr == null) {
						CreateTextRecursive(node, richText);
					}
					else {
						richText.InsertText(attr.Value);
						CreateTextRecursive(node, richText);
					}
				}
			}
		}

		public void Print() {
			// Prints with default PrintOptions through the inner control's document, so a document
			// must have been shown first.
			CadControl.Document.Print(new PrintOptions());
		}

		/// <summary>
		/// The value is kept even before an inner control exists; ShowDocument copies it to the
		/// print button each time it binds a document, and SaveAs refuses to save while it is
		/// false.
		/// </summary>
		public bool CanPrint {
			get {
				return _enablePrint;
			}
			set {
				_enablePrint = value;
				if (CadControl != null) {
					CadControl.EnablePrintButton = _enablePrint;
				}
			}
		}

		bool IFilePreviewControl.SupportsSaving => true;

		/// <summary>
		/// Shared by all instances: the gateway instance and its IsSaveLocked property are found by
		/// reflection during SaveAs. While the assembly or type is missing, the lookup runs again
		/// on each later SaveAs.
		/// </summary>
		static object _pdmNomenclatureInstance;
		static PropertyInfo _pdmNomenclatureSaveLoker;

		protected abstract Control CreateCadControl();

		protected abstract void TrySetCanEditDocuments(bool canEdit);

		private bool _enablePrint;


		/// <summary>
		/// Returns false without saving when printing is disabled or no document is shown. The
		/// nomenclature save lock, when found, is set for the whole save and cleared in the finally
		/// block. The automatic nomenclature update setting is turned off around SaveCopy and
		/// restored once SaveCopy returns; for example, true becomes false during the copy and true
		/// again afterwards.
		/// </summary>
		bool IFilePreviewControl.SaveAs(string filePath) {
			if (!CanPrint || CadControl == null || CadControl.Document == null)
				return false;

			if (_pdmNomenclatureInstance == null) {
				var pdmFramework = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "SelroLia.PdmFramework.DOCs");
				if (pdmFramework != null) {
					var gateway = pdmFramework.GetType("SelroLia.PdmFramework.DOCs.Nomenclature.NomenclatureGateway");
					if (gateway != null) {
						var regProp = gateway.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
						// IsSaveLocked
						_pdmNomenclatureSaveLoker = gateway.GetProperty("IsSaveLocked", BindingFlags.Public | BindingFlags.Instance);
						// Both properties must be found before the instance is read; otherwise the
						// instance stays null and the lock steps are skipped.
						if (_pdmNomenclatureSaveLoker != null && regProp != null) {
							_pdmNomenclatureInstance = regProp.GetValue(null, null);
						}
					}
				}
			}

			try {
				if (_pdmNomenclatureInstance != null) {
					_pdmNomenclatureSaveLoker.SetValue(_pdmNomenclatureInstance, true, null);
				}
				var nomUpdate = SelroLia.Application.Settings.DOCs.AutoUpdateNomenclature;
				SelroLia.Application.Settings.DOCs.AutoUpdateNomenclature = false;
				var result = CadControl.Document.SaveCopy(filePath);
				SelroLia.Application.Settings.DOCs.AutoUpdateNomenclature = nomUpdate;

				return result;
			} finally {
				if (_pdmNomenclatureInstance != null) {
					_pdmNomenclatureSaveLoker.SetValue(_pdmNomenclatureInstance, false, null);
				}
			}
		}

		/// <summary>
		/// Rebuilt on every read, so it reflects the current relation profile.
		/// </summary>
		public string FilePreviewInformation => GetFilePreviewInformation();

		static string GetFilePreviewInformation() {
			string result = string.Format("T-FLEX CAD Version: {0}\r\n{1}", SelroLia.Application.Version, SelroLia.Application.SystemPath);
			string relationProfileName = SelroLiaCadApiHelper.GetRelationProfileName();
			if (string.IsNullOrEmpty(relationProfileName))
				return result;
			else
				return result + Environment.NewLine + "Relation Profile: " + relationProfileName;
		}

		public void ShowFile(string fileName) {
			// The shorter overloads mean automatic window type, editable document and no fixed
			// view size.
			ShowFile(fileName, null);
		}

		public void ShowFile(string fileName, object context) {
			ShowFile(fileName, context, SelroLiaCadWindowType.Auto, false, null);
		}

		public void ShowFile(string fileName, object context, SelroLiaCadWindowType windowType, bool readOnly, Size? viewAreaSize) {
			var fileContext = new SelroLiaFileContext {
				PathName = fileName,
				Context = context,
				ReadOnly = readOnly,
				LastModificationTime = GetLastModificationTime(fileName),
			};

			// The old document is unbound from the inner control before its shared document is
			// closed, and the new context is stored before the shared document is opened with it.
			if (CadControl != null)
				CadControl.Document = null;

			CloseDocument();
			LastContext = fileContext;

			try {
				SelroLiaCadApiHelper.InitializeCancellationWindowDelay();
			} catch {
				//for compatibility with old SelroLia versions
			}
			SelroLiaSharedDocument sharedFile = SharedDocument.OpenDocument<SelroLiaSharedDocument>(fileContext);
			ShowDocument(sharedFile, windowType, !readOnly, viewAreaSize);
		}

		static DateTime GetLastModificationTime(string path) {
			// A missing file is stamped with DateTime.MaxValue in place of the value
			// File.GetLastWriteTime gives for absent paths.
			if (!File.Exists(path))
				return DateTime.MaxValue;
			return File.GetLastWriteTime(path);
		}

		protected void ShowDocument(SelroLiaSharedDocument sharedDocument, SelroLiaCadWindowType windowType, bool canEditDocument, Size? viewAreaSize) {
			// A null shared document, or one without a document, leaves CadDocument null, and
			// nothing else happens. All the work runs under SharedDocument.SyncDocuments, so other
			// threads that take that lock wait until the binding is finished.
			CadDocument = sharedDocument?.Document;
			// Обеспечиваем неодновременный доступ к документу для все потоков
			lock (SharedDocument.SyncDocuments) {
				if (CadDocument != null) {
					int pageCount = ObsoleteExtensions.SafeGetPages(CadDocument).OfType<Page>().Count();

					// Operations, workplanes and 3D nodes are counted together; the total decides
					// whether page tabs are shown and whether a default page is chosen.
					int otherCount = 0;
					foreach (ModelObject o in ObsoleteExtensions.SafeGetOperations(CadDocument)) {
						otherCount++;
					}

					foreach (ModelObject o in ObsoleteExtensions.SafeGetWorkplanes(CadDocument)) {
						otherCount++;
					}

					foreach (ModelObject o in ObsoleteExtensions.SafeGetNodes3D(CadDocument)) {
						otherCount++;
					}

					if (CadControl == null) {
						// The inner control is created once and reused for later documents until
						// it is destroyed with the handle or on disposal; the helper is attached
						// right after, and the two listed load exceptions are swallowed.
						CadControl = CreateCadControl();

						try {
							AttachHelper();
						} catch (MemberAccessException) {
							// Данного исключения быть не должно! 
							//Предполагаем что данное исключение могут получить старые селекторы технологии с версией SelroLia DOCs ниже 11.0 и  с FilePreviewControlBase до правок T158320
						} catch (TypeLoadException) {
							// Данного исключения быть не должно! 
							//Предполагаем что данное исключение могут получить старые селекторы технологии с версией SelroLia DOCs ниже 11.0 и  с FilePreviewControlBase до правок T158320
						}
					}

					if (viewAreaSize.HasValue) {
						CadControl.Bounds = new Rectangle(new Point(0, 0), viewAreaSize.Value);
					}

					TrySetCanEditDocuments(canEditDocument);
					// Tabs appear for several pages, or for one page alongside other content. For
					// example, 1 page and 0 others hides them, while 1 page and 2 operations shows
					// them; 0 pages always hides them.
					CadControl.ShowPageTabs = pageCount > 1 || (pageCount == 1 && otherCount > 0);
					CadControl.ShowControlButtons = true;
					CadControl.EnablePrintButton = CanPrint;
					CadControl.Border = false;
					CadControl.Document = CadDocument;

					// Auto lets the control choose the view; otherwise ViewType is set to true
					// only for ThreeD.
					if (windowType == SelroLiaCadWindowType.Auto) {
						CadControl.AutoSelectViewType = true;
					}
					else {
						CadControl.ViewType = windowType == SelroLiaCadWindowType.ThreeD;
					}

					// When there is no 3D content and the control has no page yet, the first page
					// of the document is shown.
					if (otherCount == 0 && CadControl.Page == null) {
						CadControl.Page = ObsoleteExtensions.SafeGetPages(CadDocument).OfType<Page>().FirstOrDefault();
					}

					CadControl.Dock = DockStyle.Fill;

					// Установка размеров области чертежа
					var view = CadDocument.ActiveView as View2D;
					if (view != null)
						view.ZoomRectangle = view.BasePage.DrawingLimits;

					Controls.Add(CadControl);
					CadControl.Document = CadDocument;
				}
			}
		}

		/// <summary>
		/// Загружает консоль линий <paramref name="fileName"/>, подставляет в неё <paramref name="parameters"/>
		/// И выводит результат подстановки на экран.
		/// </summary>
		public void ShowFileWithParameters(string fileName, string parameters) {
			// Parameters are name=value pairs separated by semicolons, and pairs that do not split
			// into exactly two parts are skipped. A text variable matches when its name without
			// the first character equals the given name, and it gets the value in double quotes
			// with single quotes trimmed. Other variables must match the full name, and their
			// commas become dots: for example, s=2,5 sets s to 2.5. Only the first matching
			// variable per pair is changed.
			ShowFile(fileName, null);

			if (CadDocument == null)
				return;

			try {
				CadDocument.BeginChanges("Variables");

				// Any exception, including a null parameters string, cancels the change block and
				// is rethrown.
				foreach (var p in parameters.Split(';')) {
					var sp = p.Split('=');

					// Обрабатываем только в случае если параметр имеет еще и значение. Не имеет смысла задавать лишние переменные в консоли линий.
					if (sp.Length == 2) {
						// Ищем var и присваиваем значение
						foreach (Variable v in ObsoleteExtensions.SafeGetVariables(CadDocument)) {
							if (!string.IsNullOrEmpty(v.Name)) {
								if (v.IsText) {
									if (v.Name.Substring(1) == sp[0]) {
										v.Expression = "\"" + sp[1].Trim('\'') + "\"";
										break;
									}

								} else if (v.Name == sp[0]) {
									string value = sp[1].Replace(',', '.');
									value = value.Trim('\'');
									v.Expression = value;
									break;
								}
							}
						}
					}
				}
				CadDocument.EndChanges();

				// Zooming and repainting happen only after the changes are committed.
				CadControl.ZoomLimits();

				// Обновляем контрол
				Invalidate();
			} catch {
				CadDocument.CancelChanges();
				throw;
			}
		}

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);

			if (CadControl != null) {
				// Keeps the inner control filling the client area; a fixed viewAreaSize set by
				// ShowDocument is replaced on the next resize.
				CadControl.Bounds = new Rectangle(new Point(0, 0), ClientSize);
			}
		}

		protected override void CreateHandle() {
			// The CAD API loader runs on every handle creation, before the base window handle
			// exists.
			APILoader.Initialize(false, false, true);
			base.CreateHandle();
		}

		void Control_DragEnter(object sender, DragEventArgs e) {
			// Both handlers do nothing while DragDropInterface is unset, even though AllowDrop is
			// on.
			DragDropInterface?.DragEnter(this, sender, e);
		}

		void Control_DragDrop(object sender, DragEventArgs e) {
			DragDropInterface?.DragDrop(this, sender, e);
		}

		#region Интерактивное CAD взаимодействие (T156970)

		/// <summary>
		/// Возникает при изменении выделенного в CAD объекта.
		/// </summary>
		public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;

		/// <summary>
		/// Возникает при его инвоцировании перерисовкой окна Стандарта
		/// </summary>
		public event EventHandler<CADControlCustomEventArgs> CADControlCustomEvent;

		/// <summary>
		/// Событие, которое происходит когда выполняется измерение объектов и по хотябы одному объекту было получено количественное и/или качественное значение атрибута <see cref="AttributeRequestType"/>.
		/// </summary>
		public event EventHandler<ObjectsMeasuredEventArgs> ObjectsMeasured;

		/// <summary>
		/// Событие возникает при изменении выделения в документе Стандарта (трехмерная сборка или чертеж со слоями).
		/// </summary>
		public event EventHandler<SelectionChangedEventArgs> CADSelectionChanged;

		public SharedDocument Document {
			get {
				// Resolved again from LastContext on every read; the selection setters cast the
				// result to SelroLiaSharedDocument to find objects.
				return SelroLiaSharedDocument.FindDocumentByContext(LastContext);
			}
		}

		public bool IsInternalControlDisposed {
			// Reports true also when no inner control exists yet.
			get { return InternalControl?.IsDisposed ?? true; }
		}

		protected virtual void RaiseObjectsMeasuredEvent(ObjectsMeasuredEventArgs args) {
			ObjectsMeasured?.Invoke(this, args);
		}

		protected virtual void RaiseSelectionChangedEvent(DocumentEventArgs e) {
			// Suppressed while CAD selection is off and while SetSelectionFragments is rewriting
			// the selection. Objects without a CADObject mapping are dropped, and a null selection
			// gives an empty array.
			if (!IsCadSelectionEnable || _skipRaiseSelection) {
				return;
			}

			var cadObjects = e.Document.Selection?.GetAllObjects().Select(o => o.GetSelroLiaCadObject()).SkipNulls().ToArray();
			if (cadObjects == null) {
				cadObjects = Array.Empty<CADObject>();
			}

			CADSelectionChanged?.Invoke(this, new SelectionChangedEventArgs(cadObjects));
		}

		protected void RaiseObjectSelectedInCadEvent(CADControlCustomEventArgs args) {
			CADControlCustomEvent?.Invoke(this, args);
		}

		/// <summary>
		/// Compared with the top byte of an object id in CheckIsWeld3D.
		/// </summary>
		private static readonly uint _weld3DObjectIdMask = 0x7E000000;

		/// <summary>
		/// Current selection as reported to clients; SelectedObject is its first element.
		/// </summary>
		private List<CADObjectInfo> _selectedObjects;
		private bool _isMouseHandlerSubscribed;
		private CADObjectTypes[] _selectableTypes;

		private CADObjectTypes[] SelectableTypes {
			get {
				return _selectableTypes;
			}
			set {
				_selectableTypes = value;
				OnSelectableTypesChanged();
			}
		}

		private void OnSelectableTypesChanged() {
			// Rebuilds the filter from scratch by disabling every type and then enabling each
			// listed one, so an empty array gives a filter with all types disabled; null removes
			// the filter.
			if (SelectableTypes != null) {
				var filter = new SelectionFilter();
				filter.DisableAllTypes();

				foreach (var type in SelectableTypes) {
					filter.Enable(type);
				}
				SelectionFilter = filter;
			} else {
				SelectionFilter = null;
			}
		}

		private SelectionFilter SelectionFilter { get; set; }

		private bool IsSelectionSession {
			get {
				// True only for a non-empty type list, so an empty array passed to
				// BeginSelectionSession leaves double-click handling off.
				return SelectableTypes != null && SelectableTypes.Length > 0;
			}
		}

		public void BeginSelectionSession(params CADObjectTypes[] selectableTypes) {
			// Can be called again to change types; the mouse handlers are attached only once, and
			// the inner control must already exist.
			SelectableTypes = selectableTypes;

			if (!_isMouseHandlerSubscribed) {
				InternalControl.MouseDown += OnMouseDown;
				InternalControl.MouseUp += OnMouseUp;
				InternalControl.MouseDblClick += OnMouseDoubleClick;
				_isMouseHandlerSubscribed = true;
			}
		}

		public void EndSelectionSession() {
			// The selection is cleared first, which raises SelectedObjectChanged if something was
			// selected, and the types are dropped afterwards.
			SelectedObject = null;
			SelectableTypes = null;

			if (_isMouseHandlerSubscribed) {
				InternalControl.MouseDown -= OnMouseDown;
				InternalControl.MouseUp -= OnMouseUp;
				InternalControl.MouseDblClick -= OnMouseDoubleClick;
				_isMouseHandlerSubscribed = false;
			}
		}

		private void RaiseSelectedObjectChanged(CADObjectInfo selectedObject) {
			SelectedObjectChanged?.Invoke(this, new SelectedObjectChangedEventArgs(selectedObject));
		}

		private void RaiseCustomEvent(object data) {
			CADControlCustomEvent?.Invoke(this, new CADControlCustomEventArgs(data));
		}

		private bool CheckIsOperation(ModelObject modelObj) {
			return modelObj != null && modelObj is SelroLia.Model.Model3D.Operation;
		}

		/// <summary>
		/// Returns false for a null object, which is the case when a search string finds nothing.
		/// With deselectAll false, the object is added to the current selection.
		/// </summary>
		private bool SetSelectedObject(ModelObject modelObject, bool deselectAll = true) {
			if (deselectAll) {
				InternalControl.Document.Selection.DeselectAll();
			}

			if (modelObject != null) {
				InternalControl.Document.Selection.Select(modelObject);
				InternalControl.Redraw();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Выделить объекты в CAD-дереве, по именам из items.
		/// </summary>
		public virtual void SelectCadObjects(IReadOnlyCollection<AssemblyItemDto> items) {

		}

		/// <summary>
		/// Заменить CAD-дерево с указанной конфигурацией
		/// </summary>
		public virtual void ChangeTree(string configuration) {

		}

		public CADObjectInfo SelectedObject {
			get {
				return _selectedObjects.FirstOrDefault();
			}
			set {
				// Does nothing when value equals the current first item and at most one item is
				// selected. A non-null value is accepted if its subtype is selectable or it passes
				// the weld check; otherwise, when operations are selectable, the found object must
				// be a 3D operation. Rejected or unfound values, or any value while no types are
				// set, change nothing and raise nothing. Null clears an existing selection and
				// raises the event.
				if (_selectedObjects.FirstOrDefault() != value || _selectedObjects.Count > 1) {
					bool isChanged = false;
					if (value != null) {
						if (SelectableTypes != null) {
							if (SelectableTypes.Contains(value.SubType) || CheckIsWeld3D(value)) {
								isChanged = SetSelectedObject(((SelroLiaSharedDocument)Document).FindModelObject(value.SearchString));
							} else if (SelectableTypes.Contains(CADObjectTypes.Operation)) {
								var modelObj = ((SelroLiaSharedDocument)Document).FindModelObject(value.SearchString);
								if (CheckIsOperation(modelObj)) {
									isChanged = SetSelectedObject(modelObj);
								}
							}
						}
					} else {
						isChanged = true;
						InternalControl.Document.Selection.DeselectAll();
						InternalControl.Document.Redraw();
					}

					if (isChanged) {
						if (value != null) {
							_selectedObjects = new List<CADObjectInfo> { value };
						} else {
							_selectedObjects.Clear();
						}

						RaiseSelectedObjectChanged(_selectedObjects.FirstOrDefault());
					}
				}
			}
		}

		public IEnumerable<CADObjectInfo> SelectedObjects {
			get {
				return _selectedObjects;
			}
			set {
				// isChanged starts true when something was selected, but each SetSelectedObject
				// call overwrites it, so with a non-null value the event follows the result for
				// the last matching item. If none matched, it follows whether the old list was
				// non-empty.
				bool isChanged = _selectedObjects.Any();
				_selectedObjects.Clear();

				if (value != null) {
					if (InternalControl != null && InternalControl.Document.Selection != null) {
						InternalControl.Document.Selection.DeselectAll();
					}

					if (SelectableTypes != null) {
						foreach (CADObjectInfo objectInfo in value) {
							if (SelectableTypes.Contains(objectInfo.SubType) || CheckIsWeld3D(objectInfo)) {
								isChanged = SetSelectedObject(((SelroLiaSharedDocument)Document).FindModelObject(objectInfo.SearchString), false);

								if (isChanged) {
									_selectedObjects.Add(objectInfo);
								}
							} else if (SelectableTypes.Contains(CADObjectTypes.Operation)) {
								var modelObj = ((SelroLiaSharedDocument)Document).FindModelObject(objectInfo.SearchString);
								if (CheckIsOperation(modelObj)) {
									isChanged = SetSelectedObject(modelObj, false);

									if (isChanged) {
										_selectedObjects.Add(objectInfo);
									}
								}
							}
						}
					}
				} else {
					isChanged = true;
					if (InternalControl != null && InternalControl.Document.Selection != null) {
						InternalControl.Document.Selection.DeselectAll();
						InternalControl.Document.Redraw();
					}
				}

				if (isChanged) {
					RaiseSelectedObjectChanged(_selectedObjects.FirstOrDefault());
				}
			}
		}

		private bool CheckIsWeld3D(CADObjectInfo objectInfo) {
			// All three conditions must hold: undefined subtype, an id whose top byte equals the
			// mask, and Weld3D among the selectable types. For example, 0x7E00012A passes the id
			// test and 0x7F00012A fails it. Both callers check SelectableTypes for null first.
			return objectInfo.SubType == CADObjectTypes.Undefined
				&& (objectInfo.ObjectId & 0xFF000000) == _weld3DObjectIdMask
				&& SelectableTypes.Contains(CADObjectTypes.Weld3D);
		}

		public InteractiveCADVersionInfo GetVersion() {
			return SelroLiaSharedDocument.GetVer();
		}

		/// <summary>
		/// -1 means no button is down; OnMouseDown stores the press position and OnMouseUp resets
		/// it.
		/// </summary>
		private int mouse_x = -1;
		private int mouse_y = -1;

		void OnMouseDown(object sender, ControlEventArgs e) {
			mouse_x = e.x;
			mouse_y = e.y;
			Select(SelectionFilter);
		}

		void OnMouseUp(object sender, ControlEventArgs e) {
			mouse_x = -1;
			mouse_y = -1;
		}

		void OnMouseDoubleClick(object sender, ControlEventArgs e) {
			Select(null);
		}

		private void Select(SelectionFilter filter) {
			// Runs for a double-click during a session, where the filter is null, or for a press
			// at a positive position. Without a filter nothing is picked, so a double-click clears
			// the selection. With a filter, the object under the stored point becomes the only
			// selected one, and SelectedObject raises SelectedObjectChanged if it differs.
			if ((IsSelectionSession && filter == null)
				|| (mouse_x > 0 && mouse_y > 0)) {
				ModelObject selectedObject = null;

				if (filter != null) {
					selectedObject = InternalControl.Select(mouse_x, mouse_y, filter);
				}

				if (InternalControl.Document.Selection != null) {
					InternalControl.Document.Selection.DeselectAll();
					if (selectedObject != null)
						InternalControl.Document.Selection.Select(selectedObject);
				}

				InternalControl.Redraw();
				SelectedObject = (selectedObject != null) ? selectedObject.CreateCADObjectInfo() : null;
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			if (IsSelectionSession && keyData == (Keys.T | Keys.Shift | Keys.Control)) {
				CADObjectInfo selectedObjectInfo = null;

				using (var writer = new LogWriter()) {
					string logFile = Path.Combine(Path.GetTempPath(), "SelroLia.TechologySelector.log");
					writer.InitializeFileMode(logFile, true);

					SelroLia.Model.ModelObject selectedObject = null;
					try {
						selectedObject = InternalControl.Document.Selection.GetAt(0);
					} catch {
						//обработка исключения для предотвращения ошибки
					}

					MessageBox.Show(this, @"Проверка соединения с DOCs.");
					writer.Write(@"STEP 1. FilePreviewControl.ProcessCmdKey" + "\r\n" +
						@"SelectedObject: " + (selectedObject == null ? "NULL" : selectedObject.DisplayName));

					if (selectedObject != null) {
						selectedObjectInfo = selectedObject.CreateCADObjectInfo();
					}
					
					writer.Write(@"STEP 2. FilePreviewControl.ProcessCmdKey" + "\r\n" +
						@"SelectedObjectInfo: " + (selectedObjectInfo == null ? "NULL" : selectedObjectInfo.ToString()));
				}
				RaiseCustomEvent(selectedObjectInfo);
			} else if (keyData == (Keys.I | Keys.Shift | Keys.Control)) {
				MessageBox.Show(FilePreviewInformation, "T-FLEX CAD Preview Control Info");
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion Интерактивное CAD взаимодействие (T156970)

		#region Explicit Реализация ITFlexCadFilePreview

		IEnumerable<CADObject> IInteractiveCADControl.GetSelectionAllObjects() {
			// Empty when there is no inner control, document or selection; objects without a
			// CADObject mapping are skipped.
			if (InternalControl?.Document?.Selection == null) {
				return Array.Empty<CADObject>();
			}

			return InternalControl.Document.Selection.GetAllObjects().Select(o => o.GetSelroLiaCadObject()).SkipNulls().ToList();
		}

		/// <summary>
		/// Set only while SetSelectionFragments rewrites the selection, so its own changes are not
		/// reported through CADSelectionChanged.
		/// </summary>
		bool _skipRaiseSelection;

		void IInteractiveCADControl.SetSelectionFragments(Guid[] guids) {
			if (InternalControl?.Document?.Selection == null) {
				return;
			}

			var document = InternalControl.Document;

			var selection = document.Selection;

			// Returns without touching anything when nothing is selected and nothing is requested.
			if (selection.GetSize() == 0 && guids.IsNullOrEmpty()) {
				return;
			}

			_skipRaiseSelection = true;

			try {
				// Inside one BeginSelection and EndSelection pair, the selection is cleared and
				// each fragment whose GUID is non-empty and listed is selected. The finally block
				// closes the pair and resets the skip flag, also on the early return for an empty
				// list.
				selection.BeginSelection();
				selection.DeselectAll();

				if (guids.IsNullOrEmpty()) {
					return;
				}

				foreach (Fragment fragment in ObsoleteExtensions.SafeGetFragments(document)) {
					var currentGuid = fragment.GetGuid();
					if (currentGuid != Guid.Empty && guids.Contains(currentGuid)) {
						selection.Select(fragment);
					}
				}
			} finally {
				selection.EndSelection();

				_skipRaiseSelection = false;
			}
		}

		void IInteractiveCADControl.SetCADSelection(bool enable) {
			IsCadSelectionEnable = enable;
		}

		public bool ExecuteDocumentRequest(FilePreviewRequest request, out string requestId) {
			// Converts the request to the application's request type and passes it on; requestId
			// comes back from the application.
			return SelroLia.Application.ExecuteDocumentRequest(SelroLiaCadRequestConverter.Convert(request), out requestId);
		}

		#endregion Explicit Реализация ITFlexCadFilePreview
	}
}
