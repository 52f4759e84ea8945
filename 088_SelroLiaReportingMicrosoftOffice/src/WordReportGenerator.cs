/*
 * Fills a Word template from a DataTable by walking the body, headers and footers and acting on
 * customXml markup, most of it tagged with the DOCsWordReportScheme URI. GetSchema walks the
 * unsaved template with an InputContext, which adds columns, child tables and relations to the
 * table's DataSet for each name it meets. Generate walks the report file with an OutputContext,
 * which reads those rows. ProcessElement descends paragraphs and tables and hands each customXml
 * element to a handler that writes a value into a run or clones markup once per list item, passing
 * that item's context to the copy. Errors go to a log file beside the report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure.Histories;
using SelroLia.DOCs.UI.Objects.References.Files.Commands;
using SelroLia.Reporting.Model;

using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Reporting.MicrosoftOffice
{
	/// <summary>
	/// Serves both schema discovery and report filling; _logFileName must be set by Initialize
	/// before LogWriter is first read, which both public entry points do.
	/// </summary>
	public class WordReportGenerator : DataSetReportGenerator, ICustomizableReportGenerator, IDisposable
	{
		/// <summary>
		/// Log path set by Initialize; LogWriter creates the file only when something is first
		/// logged.
		/// </summary>
		private string _logFileName;
		/// <summary>
		/// Opened lazily by LogWriter, then closed and cleared at the end of every ProcessDocument
		/// call, so each pass starts a new log that replaces the old file.
		/// </summary>
		private StreamWriter _logWriter;

		public WordReportGenerator() : base()
		{
		}

		private void Initialize(IReportGenerationContext context)
		{
			// The log goes in the report file's folder and is named after this type's full name
			// plus ".log".
			_logFileName = Path.Combine(Path.GetDirectoryName(context.ReportFilePath), GetType().FullName + ".log");
		}

        public override void GetSchema(DataTable masterTable, IReportGenerationContext context)
        {
            Initialize(context);
            // readOnly true selects InputContext and opens the template without saving, so only
            // the schema in masterTable's DataSet grows.
            ProcessDocument(masterTable, context.TemplateFilePath, true);
        }

        public override void Generate(DataTable dataTable, IReportGenerationContext context)
        {
            Initialize(context);
            // Must run before ProcessDocument, which opens ReportFilePath for editing and saves
            // the filled parts back into it.
            context.CopyTemplateFile();
            ProcessDocument(dataTable, context.ReportFilePath, false);
        }

        public override string DefaultReportFileExtension
        {
            get
            {
                // Returned without a leading dot.
                return "docx";
            }
        }

        /// <summary>
        /// Looks the template up by path in the file reference and returns false when no FileObject
        /// is found there; otherwise returns what the helper's OpenFile reports.
        /// </summary>
        public bool CustomizeDesign(ref byte[] data, IReportGenerationContext context, IntPtr owner)
        {
            var referenceObject = new FileReference(ServerGateway.Connection);
            var referenceFileObject = referenceObject.FindByPath(context.TemplateFilePath) as FileObject;
            if (referenceFileObject == null)
            {
                return false;
            }
            var helper = new ImportFilesUIHelper(referenceObject, null, false);
            // A zero handle means the helper gets no parent window.
            helper.ParentWndow = owner == IntPtr.Zero ? null : System.Windows.Forms.Control.FromHandle(owner);
            return helper.OpenFile(referenceFileObject, true, false);
        }

        private void ProcessDocument(DataTable dataTable, string fileName, bool readOnly)
		{
			WordprocessingDocument wordDocument = null;

			try
			{
				// The second argument is isEditable, so the schema pass opens the package
				// read-only.
				wordDocument = WordprocessingDocument.Open(fileName, !readOnly);

				int level = 0;

				WriteLevelString(level, "{ Body");

				IProcessContext context;

				if (!readOnly)
					context = new OutputContext(dataTable);
				else
					context = new InputContext(dataTable);

				// The body is walked first, then every header part and every footer part, all with
				// one context, so in the schema pass all of them add to the same schema and the
				// same id counters.
				ProcessElement(wordDocument.MainDocumentPart.Document.Body, level, context, true);

				// Each part is saved right after its own walk, so a failure in a header leaves an
				// already saved body as it is; nothing is saved in the schema pass.
				if (!readOnly)
					wordDocument.MainDocumentPart.Document.Save();

				foreach (var header in wordDocument.MainDocumentPart.HeaderParts)
				{
					ProcessElement(header.Header, level, context, true);
					if (!readOnly)
						header.Header.Save();
				}

				foreach (var footer in wordDocument.MainDocumentPart.FooterParts)
				{
					ProcessElement(footer.Footer, level, context, true);
					if (!readOnly)
						footer.Footer.Save();
				}

				WriteLevelString(level, "}");
			}
			catch (Exception ex)
			{
				// Any exception, from opening or from processing, ends the pass here; only the
				// file name and message are logged and the caller sees no exception.
				LogWriter.WriteLine(Strings.Messages.ReportFileOpeningError, fileName);
				LogWriter.WriteLine(ex.Message);
			}
			finally
			{
				// The log writer is closed so the next pass reopens and overwrites the file.
				wordDocument?.Dispose();
				if (_logWriter != null)
				{
					_logWriter.Close();
					_logWriter = null;
				}
			}
		}

        /// <summary>
        /// With ChildFlag true the walk covers the children of oxElement one level deeper; with
        /// false it starts at oxElement itself and goes on through its following siblings, so
        /// callers pass a freshly appended last child to visit just that child.
        /// </summary>
        private void ProcessElement(DocumentFormat.OpenXml.OpenXmlElement oxElement, int level, IProcessContext context, bool ChildFlag)
		{
			OpenXmlElement element;
			if (ChildFlag)
			{
				level++;
				element = oxElement.FirstChild;
			}
			else
				element = oxElement;
			while (element != null)
			{
				// Only paragraphs, tables, rows, cells and customXml elements are entered; any
				// other element, such as a plain run or a structured document tag, is skipped with
				// its whole subtree.
				switch (element.LocalName)
				{
					case "p":
						{
							WriteLevelString(level, "{ Paragraph");
							ProcessElement(element, level, context, true);
							WriteLevelString(level, "}");
							break;
						}
					case "tbl":
						{
							WriteLevelString(level, "{ Table");
							ProcessElement(element, level, context, true);
							WriteLevelString(level, "}");
							break;
						}
					case "tr":
						{
							WriteLevelString(level, "{ TableRow");
							ProcessElement(element, level, context, true);
							WriteLevelString(level, "}");
							break;
						}
					case "tc":
						{
							WriteLevelString(level, "{ TableCell");
							ProcessElement(element, level, context, true);
							WriteLevelString(level, "}");
							break;
						}
					case "customXml":
						{
							if (element is CustomXmlBlock)
							{
								var cxBlock = (CustomXmlBlock)element;
								// The handler returns the block to continue from; for a repeated
								// report block that is the last copy inserted, so the loop moves
								// past all copies without walking them again.
								element = ProcessCustomXmlBlock(level, context, cxBlock);
							}
							else
							if (element is CustomXmlRun)
							{
								var cxRun = (CustomXmlRun)element;
								var elementName = (string)cxRun.Element;
								// Object runs in the report scheme are list templates; every other
								// custom run is treated as a single value.
								if (elementName == "Object" && HasDOCsWordReportScheme(cxRun))
								{
									WriteLevelString(level, "{ CustomXmlRun:" + elementName);
									ProcessCustomXmlRunObject(cxRun, level, context);
									WriteLevelString(level, "}");
								}
								else
									ProcessCustomXmlRun(cxRun, level, context);
							}
							else
                            if (element is CustomXmlRow)
                            {
                                var cxElem = (CustomXmlRow)element;
                                // The next sibling is taken first because ProcessCustomXmlRow
                                // inserts its copies before the row and then removes it. Stepping
                                // back from that sibling puts the cursor on the last inserted
                                // copy, so the NextSibling at the loop's end reaches the original
                                // next sibling and the already filled copies are not walked again.
                                // When the row was last, the walk ends here.
                                element = element.NextSibling();
                                ProcessCustomXmlRow(level, context, cxElem);
                                if (element != null)
                                    element = element.PreviousSibling();
                            }
                            else
							if (element is CustomXmlCell)
							{
								var cxCell = (CustomXmlCell)element;
								var elementName = (string)cxCell.Element;
								
								WriteLevelString(level, "{ CustomXmlCell:" + elementName);

								// A cell-level Object repeats paragraph content inside the cell;
								// any other cell gets one value.
								if (elementName == "Object" && HasDOCsWordReportScheme(cxCell))
									ProcessCustomXmlCellObject(cxCell, level, context);
								else
									ProcessCustomXmlCell(cxCell, level, context);
								
								WriteLevelString(level, "}");
							}
							else
							{
								WriteLevelString(level, "{ CustomXmlBlock: Неизвестный элемент");
								WriteLevelString(level, "}");
							}

							break;
						}
				}
				if (element != null)
					element = element.NextSibling();
			}
		}

		private void ProcessCustomXmlRow(
			int level, 
			IProcessContext context, 
			CustomXmlRow cxRow
			)
		{
			// Makes one table row per item of the named list, each a filled copy of the wrapped
			// row, and then removes the wrapper.
			var s = (string)cxRow.Element;
			WriteLevelString(level, "{ CustomXmlRow:" + s);
			try
			{
				var cxProperties = cxRow.GetFirstChild<CustomXmlProperties>();
				var ia = ProcessXmlProperties(cxProperties);
				// No recognised property leaves the row as it is; this and the other early returns
				// also keep the wrapper, which is removed only after the loop.
				if (!ia.Exist)
					return;
				if (ia.Name == "")
				{
					WriteLevelString(
						level, "Ошибка: не задан параметр 'Name'"
					);
					return;
				}

				var tr = cxRow.GetFirstChild<TableRow>();
				if (tr == null)
				{
					WriteLevelString(
						level, "Ошибка: внутри тега 'CustomXmlRow' не найден тег'TableRow'"
					);
					return;
				}

				// A null list, from an empty name or a failed lookup, leaves the wrapper in place.
				var itemList = GetItemList(ia.Name, ia.Sort, level, context);
				if (itemList == null)
					return;

				// The prototype is cloned before any copy is filled, so every copy starts from the
				// untouched template and not from a filled row.
				var tm = (TableRow)tr.CloneNode(true);

				for (int i = 0; i < itemList.Length; i++)
				{
					// Example: with 3 items and ApplyTo "!first", rows are made only for the items
					// at index 1 and 2.
					if (!TestApplyToConditions(i, itemList.Length, ia.ApplyTo, context.IsReadOnly))
						continue;

					WriteLevelString(level, "{ CustomXmlRow:" + s + " #" + (itemList[i].Number).ToString());
					var tm2 = (TableRow)tm.CloneNode(true);
					// Inserting before the wrapper keeps the copies in list order ahead of it.
					cxRow.InsertBeforeSelf(tm2);

					// The copy is walked with the item's own context, so names inside it resolve
					// against that row and "#" gives its number.
					ProcessElement(tm2, level, itemList[i], true);
				}
                // With an empty list the table ends up with no row from this template at all.
                cxRow.Remove();
            }
            finally
			{
				WriteLevelString(level, "}");
			}
		}

		private CustomXmlBlock ProcessCustomXmlBlock(
			int level, 
			IProcessContext context, 
			CustomXmlBlock cxBlock)
		{
			// Blocks without the scheme URI are returned with their content unwalked; only the
			// closing marker below applies to them.
			if (HasDOCsWordReportScheme(cxBlock))
			{
				var elementName = (string)cxBlock.Element;
				if (elementName == "Item")
				{
					WriteLevelString(level, "{ CustomXmlBlockItem:" + elementName);
					ProcessCustomXmlBlockItem(cxBlock, level, context);
				}
				else
				if (elementName == "Cell")
				{
					WriteLevelString(level, "{ CustomXmlBlockCell:" + elementName);
					ProcessCustomXmlBlockCell(cxBlock, level, context);
				}
				else
				if (elementName == "DOCsWordReport")
				{
					var cxProperties = cxBlock.GetFirstChild<CustomXmlProperties>();
					var ia = ProcessXmlProperties(cxProperties);
					// Repeated holds only when the Repeated attribute is exactly "true".
					if (ia.Repeated)
					{
						// For an OutputContext these are all rows of the master table; for an
						// InputContext only the context itself, so the schema pass walks the block
						// once.
						var disjointReportObjects = context.Objects;
						var cxBlockClone = (CustomXmlBlock)cxBlock.CloneNode(true);
						for (int i = 0; i < disjointReportObjects.Length; i++)
						{
							// Example: 3 objects with ApplyTo "!first": index 0 is skipped, index
							// 1 fills the original block and adds one copy because index 2 still
							// passes, and index 2 fills that copy, giving 2 blocks.
							if (!TestApplyToConditions(i, disjointReportObjects.Length, ia.ApplyTo, context.IsReadOnly))
								continue;

							WriteLevelString(level, "{ CustomXmlBlockReport:" + elementName + " #" + (i + 1).ToString());
							ProcessElement(cxBlock, level, disjointReportObjects[i], true);

							// A new copy is inserted after the current block only when a later
							// object passes ApplyTo. The last object fills the last copy, and no empty
							// block is left behind.
							if (Enumerable.Range(i + 1, disjointReportObjects.Length - i - 1).Any(k => TestApplyToConditions(k, disjointReportObjects.Length, ia.ApplyTo, context.IsReadOnly)))
							{
								var cxBlockClone2 = (CustomXmlBlock)cxBlockClone.CloneNode(true);
								cxBlock.InsertAfterSelf(cxBlockClone2);
								cxBlock = cxBlockClone2;
								WriteLevelString(level, "}");
							}
						}
					}
					else
					{
						WriteLevelString(level, "{ CustomXmlBlockReport:" + elementName);
						// Without Repeated, the block's content is walked once with the caller's
						// context.
						ProcessElement(cxBlock, level, context, true);
					}
				}
				else
				if (elementName == "Object")
				{
					var cxProperties = cxBlock.GetFirstChild<CustomXmlProperties>();
					var ia = ProcessXmlProperties(cxProperties);
					// Without properties or a list, the block is returned untouched.
					if (!ia.Exist)
						return cxBlock;

					var itemList = GetItemList(ia.Name, ia.Sort, level, context);
					if (itemList == null)
						return cxBlock;
					// The original content is kept as a prototype; the block is cleared down to
					// its first child, where the properties element is expected, and then gets a
					// copy of every other child per passing item. Example: properties plus 2
					// paragraphs with 3 items gives properties plus 6 paragraphs.
					var elementClone = cxBlock.CloneNode(true);
					cxBlock.RemoveAllChildren();
					cxBlock.AppendChild(elementClone.FirstChild.CloneNode(true));
					for (int j = 0; j < itemList.Length; j++)
					{
						if (!TestApplyToConditions(j, itemList.Length, ia.ApplyTo, context.IsReadOnly))
							continue;

						OpenXmlElement clone = elementClone.FirstChild;
						while ((clone = clone.NextSibling()) != null)
						{
							cxBlock.AppendChild(clone.CloneNode(true));
							// Only the child just appended is walked, since it is last and has no
							// following sibling.
							ProcessElement(cxBlock.LastChild, level, itemList[j], false);
						}
					}
				}
				else
					WriteLevelString(level,
						"{ CustomXmlBlock: ошибка - неизвестный элемент '" +
						(string)cxBlock.Uri + ":" + (string)cxBlock.Element + "'");
			}
			// One closing marker serves every branch, including blocks outside the scheme.
			WriteLevelString(level, "}");
			return cxBlock;
		}

		private static bool HasDOCsWordReportScheme(CustomXmlElement cxBlock)
		{
			// Compares the uri attribute with the exact, case-sensitive text DOCsWordReportScheme.
			return cxBlock.GetAttributes().Any(x => x.LocalName == "uri" && x.Value == "DOCsWordReportScheme");
		}

		private bool TestApplyToConditions(int CurrentNumber, int MaxNumber, ApplyToConditions ApplyTo, bool ReadOnly)
		{
			// CurrentNumber is zero-based and MaxNumber is the list length. The schema pass always
			// passes, so markup meant only for some items is still read.
			if (ReadOnly || ApplyTo == null || !ApplyTo.Exist)
				return true;

			// Every set flag must hold at once, so "first,last" keeps an item only in a list of
			// one; in a list of 3 it keeps none.
			if (ApplyTo.First && CurrentNumber != 0)
				return false;
			if (ApplyTo.Last && CurrentNumber != MaxNumber - 1)
				return false;

			if (ApplyTo.NotFirst && CurrentNumber == 0)
				return false;
			if (ApplyTo.NotLast && CurrentNumber == MaxNumber - 1)
				return false;

			return true;
		}

		private void WriteLevelString(int level, string str)
		{
		}

		private ItemAttributes ProcessXmlProperties(CustomXmlProperties element)
		{
			// Collects known attribute names from customXmlPr; Exist turns true as soon as any
			// known name appears, unknown names are ignored, a repeated name overwrites the
			// earlier value, and a null element gives defaults with Exist false.
			var ia = new ItemAttributes();
			if (element == null)
				return ia;
			var ia2 = element;
			if (ia2 == null)
				return ia;
			var attrs = ia2.Elements<CustomXmlAttribute>();
			if (attrs == null)
				return ia;
			foreach (CustomXmlAttribute attr in attrs)
			{
				switch ((string)attr.Name)
				{
					case "Name":
						ia.Exist = true;
						ia.Name = (string)attr.Val;
						break;
					case "Format":
						ia.Exist = true;
						ia.Format = (string)attr.Val;
						break;
					case "Condition":
						ia.Exist = true;
						ia.Condition = (string)attr.Val;
						break;
					case "Repeated":
						ia.Exist = true;
						// Only the exact lowercase text "true" sets Repeated; "True" leaves it
						// false.
						if ((string)attr.Val == "true")
							ia.Repeated = true;
						break;
					case "ApplyTo":
						ia.Exist = true;
						ia.ApplyTo = new ApplyToConditions((string)attr.Val);
						break;
					case "Sort":
						ia.Exist = true;
						ia.Sort = (string)attr.Val;
						break;
				}
			}

			return ia;
		}

		private void ProcessCustomXmlRun(CustomXmlRun cxRun, int level, IProcessContext context)
		{
			// Writes one value into the first run inside an inline custom element.
			var s = (string)cxRun.Element;
			WriteLevelString(level, "{ CustomXmlRun:" + s);
			try
			{
				var cxProperties = cxRun.GetFirstChild<CustomXmlProperties>();
				var ia = ProcessXmlProperties(cxProperties);
				if (!ia.Exist)
					return;
				if (ia.Name == "")
				{
					WriteLevelString(
						level, "Ошибка: не задан параметр 'Name'"
					);
					return;
				}
				WriteRunText(cxRun, level, ia, context);
			}
			finally
			{
				WriteLevelString(level, "}");
			}
		}

		private void ProcessCustomXmlBlockItem(CustomXmlBlock cxBlock, int level, IProcessContext context)
		{
			// Writes one value into the first run of the block's first paragraph; WriteRunText
			// then trims or rebuilds the rest of that paragraph.
			var cxProperties = cxBlock.GetFirstChild<CustomXmlProperties>();
			var ia = ProcessXmlProperties(cxProperties);
			if (!ia.Exist)
				return;

			if (ia.Name == "")
			{
				WriteLevelString(
					level, "Ошибка: не задан параметр 'Name'"
				);
				return;
			}

			var paragraph
				= cxBlock.GetFirstChild<Paragraph>();
			if (paragraph == null)
			{
				WriteLevelString(
					level, "Ошибка: внутри тега 'CustomXmlBlock' не найден тег'Paragraph'"
				);
				return;
			}

			WriteRunText(paragraph, level, ia, context);
		}

		private void ProcessCustomXmlBlockCell(
			CustomXmlBlock cxBlock,
			int level, 
			IProcessContext context
			)
		{
			// Same steps as ProcessCustomXmlBlockItem, for a block named Cell.
			var cxProperties = cxBlock.GetFirstChild<CustomXmlProperties>();
			var ia = ProcessXmlProperties(cxProperties);
			if (!ia.Exist)
				return;

			if (ia.Name == "")
			{
				WriteLevelString(
					level, "Ошибка: не задан параметр 'Name'"
				);
				return;
			}

			var paragraph
				= cxBlock.GetFirstChild<Paragraph>();
			if (paragraph == null)
			{
				WriteLevelString(
					level, "Ошибка: внутри тега 'CustomXmlBlock' не найден тег'Paragraph'"
				);
				return;
			}

			WriteRunText(paragraph, level, ia, context);
		}

		private void ProcessCustomXmlRunObject(
			CustomXmlRun cxRun,
			int level, 
			IProcessContext context
			)
		{
			// Repeats the content of an inline Object element once per passing item: the first
			// child is kept and a filled copy of every other child is appended per item, as in the
			// block Object branch.
			var cxProperties = cxRun.GetFirstChild<CustomXmlProperties>();
			var ia = ProcessXmlProperties(cxProperties);
			if (!ia.Exist)
				return;

			if (ia.Name == "")
			{
				WriteLevelString(
					level, "Ошибка: не задан параметр 'Name'"
				);
				return;
			}

			var itemList = GetItemList(ia.Name, ia.Sort, level, context);
			if (itemList == null)
				return;
			var elementClone = cxRun.CloneNode(true);
			cxRun.RemoveAllChildren();
			cxRun.AppendChild(elementClone.FirstChild.CloneNode(true));
			for (int j = 0; j < itemList.Length; j++)
			{
				if (!TestApplyToConditions(j, itemList.Length, ia.ApplyTo, context.IsReadOnly))
					continue;

				OpenXmlElement clone = elementClone.FirstChild;
				while ((clone = clone.NextSibling()) != null)
				{
					cxRun.AppendChild(clone.CloneNode(true));
					ProcessElement(cxRun.LastChild, level, itemList[j], false);
				}
			}
		}

		private void ProcessCustomXmlCellObject(
			CustomXmlCell cxCell,
			int level,
			IProcessContext context
			)
		{
			// Repeats the content of the first paragraph of the wrapped cell per passing item; the
			// paragraph keeps its first child, normally its paragraph properties, and gets copies
			// of its other children for each item.
			var cxProperties = cxCell.GetFirstChild<CustomXmlProperties>();
			var ia = ProcessXmlProperties(cxProperties);
			if (!ia.Exist)
				return;

			if (ia.Name == "")
			{
				WriteLevelString(
					level, "Ошибка: не задан параметр 'Name'"
				);
				return;
			}

			var cell
				= cxCell.GetFirstChild<TableCell>();
			if (cell == null)
			{
				WriteLevelString(
					level, "Ошибка: внутри тега 'CustomXmlCell' не найден тег'TableCell'"
				);
				return;
			}

			var paragraph
				= cell.GetFirstChild<Paragraph>();
			if (paragraph == null)
			{
				WriteLevelString(
					level, "Ошибка: внутри тега 'TableCell' не найден тег'Paragraph'"
				);
				return;
			}

			// The list is looked up only after the cell and paragraph are found, so a malformed
			// cell adds no child table in the schema pass.
			var itemList = GetItemList(ia.Name, ia.Sort, level, context);
			if (itemList == null)
				return;
			var elementClone = paragraph.CloneNode(true);
			paragraph.RemoveAllChildren();
			paragraph.AppendChild(elementClone.FirstChild.CloneNode(true));
			for (int j = 0; j < itemList.Length; j++)
			{
				if (!TestApplyToConditions(j, itemList.Length, ia.ApplyTo, context.IsReadOnly))
					continue;

				OpenXmlElement clone = elementClone.FirstChild;
				while ((clone = clone.NextSibling()) != null)
				{
					paragraph.AppendChild(clone.CloneNode(true));
					ProcessElement(paragraph.LastChild, level, itemList[j], false);
				}
			}
		}

		private void ProcessCustomXmlCell(
			CustomXmlCell cxCell,
			int level, 
			IProcessContext context
			)
		{
			// Writes one value into the first run of the first paragraph of the wrapped cell.
			var cxProperties=cxCell.GetFirstChild<CustomXmlProperties>();
			var ia = ProcessXmlProperties(cxProperties);
			if (!ia.Exist)
				return;

			if (ia.Name == "")
			{
				WriteLevelString(
					level, "Ошибка: не задан параметр 'Name'"
				);
				return;
			}

			var cell
				= cxCell.GetFirstChild<TableCell>();
			if (cell == null)
			{
				WriteLevelString(
					level, "Ошибка: внутри тега 'CustomXmlCell' не найден тег'TableCell'"
				);
				return;
			}

			var paragraph
				= cell.GetFirstChild<Paragraph>();
			if (paragraph == null)
			{
				WriteLevelString(
					level, "Ошибка: внутри тега 'TableCell' не найден тег'Paragraph'"
				);
				return;
			}

			WriteRunText(paragraph, level, ia, context);
		}

		private void WriteRunText(
			OpenXmlElement parentElement, 
			int level, 
			ItemAttributes ia, 
			IProcessContext context)
		{
			// Replaces the first run's text under parentElement with the named value. One line
			// goes into that run's first Text element and every sibling after the run is removed,
			// while elements before it stay. Any other line count rebuilds the parent as one run
			// per line with break runs between them.
			var run = parentElement.GetFirstChild<Run>();
			if (run == null)
			{
				WriteLevelString(
					level, 
					string.Format("Ошибка: внутри тега '{0}' не найден тег 'Run'", parentElement.GetType().Name)
                    );
				return;
			}
			var text = run.GetFirstChild<Text>();
			if (text == null)
			{
				WriteLevelString(
					level,
					"Ошибка: внутри тега 'Run' не найден тег 'Text'"
					);
				return;
			}

			var itemText = GetItemText(ia.Name, ia.Format, level, context);
			// Empty lines are dropped, so on Windows "A\r\n\r\nB" gives the two lines A and B and
			// produces run A, a break run, run B.
			string[] splitString = (itemText ?? string.Empty).Split(
				new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			var lineCount = splitString.Count();

			if (lineCount == 1)
			{
				text.Text = GetItemText(ia.Name, ia.Format, level, context);
				WriteLevelString(level, text.Text);

				// Удалим остальные элементы
				OpenXmlElement next;
				while ((next = run.NextSibling()) != null)
					next.Remove();
			}
			else
			{
				// The old content is cloned before clearing because it serves as the prototype for
				// every new run. With zero lines the parent keeps only its paragraph properties, if any.
				var elementClone = parentElement.CloneNode(true);
				parentElement.RemoveAllChildren();
				var paragraphProperties = elementClone.GetFirstChild<ParagraphProperties>();
				if (paragraphProperties != null)
					parentElement.AppendChild(paragraphProperties.CloneNode(true));

				for (int i = 0; i < lineCount; i++)
				{
					AppendRunText(parentElement, elementClone, splitString[i]);
					WriteLevelString(level, splitString[i]);

					if (i < lineCount - 1)
					{
						AppendRunBreak(parentElement, elementClone);
					}
				}
			}
		}

		private Run AppendRunFromPrototype(OpenXmlElement parentElement, OpenXmlElement prototype)
		{
			// Picks a run to copy for its formatting: the prototype's only child when that is a
			// run, otherwise the last run after the first child that holds a Text element, the
			// first child itself never being chosen. A new empty run is used when none qualifies,
			// and the clone appended to parentElement is returned.
			OpenXmlElement element = prototype.FirstChild;
			OpenXmlElement run = null;
			if (element != null)
			{
				// Если в прототипе только один элемент типа Run - копируем его как есть
				if (prototype.ChildElements.Count == 1 && element is Run)
					run = element;
				else
				{
					// Ищем среди дочерних элементов элемент Run, в котором есть Text элемент
					while ((element = element.NextSibling()) != null)
					{
						if (element is Run && element.GetFirstChild<Text>() != null)
						{
							run = element;
						}
					}
				}
			}
			if (run == null)
				run = new Run();

			parentElement.AppendChild(run.CloneNode(true));
			return (Run)parentElement.LastChild;
		}

		private void AppendRunText(OpenXmlElement parentElement, OpenXmlElement prototype, string text)
		{
			// The cloned run keeps its properties and other children; only its first Text is
			// overwritten, or a new one is added.
			var run = AppendRunFromPrototype(parentElement, prototype);

			var runText = run.GetFirstChild<Text>();
			if (runText == null)
			{
				runText = new Text();
				run.AppendChild(runText);
			}
			runText.Text = text;
		}

		private void AppendRunBreak(OpenXmlElement parentElement, OpenXmlElement prototype)
		{
			var run = AppendRunFromPrototype(parentElement, prototype);

			// The clone is emptied, run properties included, so the break run carries no
			// formatting of its own.
			run.RemoveAllChildren();
			var runBreak = new Break();
			run.AppendChild(runBreak);
		}

		private IProcessContext[] GetItemList(
			string name,
			string sort,
			int level,
			IProcessContext context
			)
		{
			// Null comes back for an empty name, for a list context asked for a named list, and
			// when the lookup throws, which is logged.
			if (string.IsNullOrEmpty(name))
				return null;

			// At the output root, which is a list but not a single row, only "this" works and
			// gives every row of the master table.
			if (name == "this" && context.IsList)
				return context.GetObjects("this", sort);

			if (!context.IsSingle)
			{
				WriteLevelString(level,
					"Ошибка: не найден объект '" + name + "'. Найден список объектов.");
				return null;
			}

			IProcessContext[] itemList = null;
			try
			{
				itemList = context.GetObjects(name, sort);
			}
			catch (Exception ex)
			{
				LogWriter.WriteLine(Strings.Messages.ObjectListGettingError);
				LogWriter.WriteLine(ex.Message);
			}
			if (itemList == null)
			{
				WriteLevelString(level,
					"Ошибка: не найден список объектов '" + name + "'. Найден объект.");
				return null;
			}

			return itemList;
		}

		private string GetItemText(string name, string format, int level, IProcessContext context)
		{
			// The placeholder is returned when the name is empty, the context is null or not a
			// single object, or the value is null.
			string result = "__________";

			if (string.IsNullOrEmpty(name))
				return result;

			if (context == null)
				return result;

			// "#" returns the item's one-based number from GetObjects without reading a column.
			if (name == "#")
				return context.Number.ToString();

			if (!context.IsSingle)
			{
				WriteLevelString(level,
					"Ошибка: не найден объект '" + name + "'. Найден список объектов.");
				return result;
			}

			try
			{
				// "$" is not passed on as a format; the raw value is fetched and, if it parses as
				// a double, replaced by the result of Валюта.Рубли.Пропись, while a value that
				// does not parse is kept as fetched.
				var format2 = format == "$" ? "" : format;
				var str = context.GetValue(name, format2);
				if (str == null)
				{
					WriteLevelString(level, "Ошибка: не найден объект '" + name + "'");
					return result;
				}

				// Делаем преобразование в пропись, для строки с валютой
				if (format == "$")
				{
					double rub = 0;
					if (double.TryParse(str, out rub))
					{
						str = Валюта.Рубли.Пропись(rub);
					}
				}

				result = str;
			}
			catch (Exception ex)
			{
				LogWriter.WriteLine(Strings.Messages.ParameterValueGettingError, name);
				LogWriter.WriteLine(ex.Message);

				try
				{
					// After a failure with a format given, the value is fetched once more with a
					// null format; without a format, or if the retry throws too, the placeholder
					// stays.
					if (!string.IsNullOrEmpty(format))
					{
						WriteLevelString(level, "Ошибка: неверный формат '" + format + "' для объекта '" + name + "'");
						result = context.GetValue(name, null);
					}
				}
				catch (Exception ex2)
				{
					LogWriter.WriteLine(Strings.Messages.ParameterValueGettingError, name);
					LogWriter.WriteLine(ex2.Message);
				}
			}

			return result;
		}

		private StreamWriter LogWriter
		{
			// Created on first read: makes the log folder if needed and opens _logFileName with
			// AutoFlush on, so each line reaches disk at once; StreamWriter(string) overwrites an
			// existing file.
			get
			{
				if (_logWriter == null)
				{
					if (!Directory.Exists(Path.GetDirectoryName(_logFileName)))
						Directory.CreateDirectory(Path.GetDirectoryName(_logFileName));
					_logWriter = new StreamWriter(_logFileName);
					_logWriter.AutoFlush = true;
				}

				return _logWriter;
			}
		}

		public void Dispose()
		{
			// Releases a writer still open; ProcessDocument normally closes it already.
			if (_logWriter != null)
				_logWriter.Dispose();

			GC.SuppressFinalize(this);
		}

		private class ItemAttributes
		{
			/// <summary>
			/// Name, Format and Condition start empty so the handlers' Name == "" checks work
			/// without null; Sort and ApplyTo stay null unless set.
			/// </summary>
			public ItemAttributes()
			{
				Name = string.Empty;
				Format = string.Empty;
				Condition = string.Empty;
			}

			public string Name { get; set; }
			public string Format { get; set; }
			public string Condition { get; set; }
			public ApplyToConditions ApplyTo { get; set; }
			public bool Repeated { get; set; }
			public bool Exist { get; set; }
			public string Sort { get; set; }
		}

		/// <summary>
		/// Flags from a comma-separated ApplyTo value; Exist marks that at least one recognised
		/// token was present.
		/// </summary>
		private class ApplyToConditions
		{
			public ApplyToConditions()
			{
				First = false;
				Last = false;
				NotFirst = false;
				NotLast = false;
				Exist = false;
			}

			public ApplyToConditions(string s)
			{
				// Matching ignores case and surrounding spaces, so "First, !LAST" sets First and
				// NotLast; unknown tokens are ignored, and with none recognised Exist stays false,
				// which TestApplyToConditions treats as no filter.
				s = s.ToLower();
				string[] conditionArr = s.Split(',');
				First = false;
				Last = false;
				NotFirst = false;
				NotLast = false;
				Exist = false;

				foreach (string elem in conditionArr)
				{
					switch (elem.Trim())
					{
						case "first":
							First = true;
							Exist = true;
							break;
						case "!first":
							NotFirst = true;
							Exist = true;
							break;
						case "last":
							Last = true;
							Exist = true;
							break;
						case "!last":
							NotLast = true;
							Exist = true;
							break;
					}
				}
			}

			public bool First { get; set; }
			public bool Last { get; set; }
			public bool NotFirst { get; set; }
			public bool NotLast { get; set; }
			public bool Exist { get; set; }
		}

		/// <summary>
		/// Schema-building context for GetSchema. It always reports itself as list, single and
		/// read-only, so every branch of the template is entered once and each name becomes a
		/// column or a child table.
		/// </summary>
		private class InputContext : IProcessContext
		{
			/// <summary>
			/// _counter numbers the child contexts this one creates; _id is this context's own
			/// number, 0 for the root.
			/// </summary>
			private int _counter;
			private int _id;

			private DataSet _dataSet;
			private DataTable _dataTable;

			/// <summary>
			/// Adds a child table to the same DataSet with a nullable int foreign-key column named
			/// by SpecialFields.FormatForeignKey from the owner's table name, and a relation from
			/// the owner's key column to it. The relation records the template name as Tag, whether
			/// one object was asked for, and the owner's id as ContextId, which
			/// OutputContext.FindRelation later matches.
			/// </summary>
			private InputContext(InputContext owner, string name, bool singleObject)
			{
				// Ids come from the owner's counter, so the children of one owner get 1, 2, 3 in
				// the order the template asks for them.
				_id = ++owner._counter;
				_dataSet = owner._dataSet;
				_dataTable = _dataSet.Tables.Add();

				DataColumn primaryKeyColumn = GetPrimaryKeyColumn(owner._dataTable);

				DataColumn foreignKeyColumn = new DataColumn(SpecialFields.FormatForeignKey(owner._dataTable.TableName), typeof(int));
				foreignKeyColumn.AllowDBNull = true;
				foreignKeyColumn.DefaultValue = null;

				_dataTable.Columns.Add(foreignKeyColumn);
				_dataTable.AcceptChanges();

				DataRelation relation = _dataSet.Relations.Add(primaryKeyColumn, foreignKeyColumn);
				relation.ExtendedProperties["Tag"] = name;
				relation.ExtendedProperties["SingleObject"] = singleObject;
				relation.ExtendedProperties["ContextId"] = owner._id;

				_dataSet.AcceptChanges();
			}

			public InputContext(DataTable dataTable)
			{
				_dataSet = dataTable.DataSet;
				_dataTable = dataTable;

				GetPrimaryKeyColumn(_dataTable);
			}

			#region IProcessContext members

			public bool IsList
			{
				get { return true; }
			}

			public bool IsSingle
			{
				get { return true; }
			}

			public bool IsReadOnly
			{
				get { return true; }
			}

			public int Number
			{
				get { return 0; }
			}

			public IProcessContext[] Objects
			{
				get { return new IProcessContext[] { this }; }
			}

			public IProcessContext[] GetObjects(string name, string sort)
			{
				if (name == "this")
					return Objects;

				// Every name other than "this" adds a new child table on each call and is returned
				// as a one-item list, so its template content is walked once.
				return new IProcessContext[] { new InputContext(this, name, false) };
			}

			public IProcessContext GetObject(string name)
			{
				return new InputContext(this, name, true);
			}

			/// <summary>
			/// Adds a string column for a name the table lacks, storing a non-empty format in its
			/// extended properties, and returns the name itself as the text; a name already present
			/// keeps its first column and format.
			/// </summary>
			public string GetValue(string name, string format)
			{
				if (!_dataTable.Columns.Contains(name))
				{
					DataColumn column = _dataTable.Columns.Add(name, typeof(string));
					if (!string.IsNullOrEmpty(format))
						column.ExtendedProperties["Format"] = format;
				}

				return name;
			}

			#endregion
		}

		/// <summary>
		/// Filling context for Generate. The root holds the master table and is a list with Number
		/// 0; each item holds one row, is single, and gets a one-based Number.
		/// </summary>
		private class OutputContext : IProcessContext
		{
			/// <summary>
			/// _counter numbers the child lists fetched from this item; _id is the ContextId its
			/// relations are matched by.
			/// </summary>
			private int _counter;
			private int _id;

			private DataTable _dataTable;
			private DataRow _dataRow;
			private int _number;

			private OutputContext(DataRow dataRow, int id)
			{
				_id = id;
				_dataRow = dataRow;
				// Items start at 1; GetObjects and GetObject renumber them by position.
				_number = 1;
			}

			public OutputContext(DataTable dataTable)
			{
				_dataTable = dataTable;
			}

			#region IProcessContext members

			public bool IsList
			{
				get { return _dataTable != null; }
			}

			public bool IsSingle
			{
				get { return _dataRow != null; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public int Number
			{
				get { return _number; }
			}

			public IProcessContext[] Objects
			{
				get { return GetObjects("this", string.Empty); }
			}

			public IProcessContext[] GetObjects(string name, string sort)
			{
				OutputContext[] result;

				if (name == "this")
				{
					// Sort applies only when it names a column of the table; values are ordered
					// with the default comparer, database nulls first.
					if (!string.IsNullOrEmpty(sort) && _dataTable.Columns.Contains(sort))
						result = _dataTable.Rows.Cast<DataRow>().OrderBy(row => row.IsNull(sort) ? null : row[sort]).Select(row => new OutputContext(row, _id)).ToArray();
					else
						result = _dataTable.Rows.Cast<DataRow>().Select(row => new OutputContext(row, _id)).ToArray();
				}
				else
				{
					// Counting from 1 per item follows the order in which InputContext gave ids to
					// child tables, as long as the template is walked in the same order in both
					// passes.
					int id = ++_counter;
					DataRelation relation = FindRelation(name);
					if (!string.IsNullOrEmpty(sort) && relation.ChildTable.Columns.Contains(sort))
						result = _dataRow.GetChildRows(relation).OrderBy(row => row.IsNull(sort) ? null : row[sort]).Select(row => new OutputContext(row, id)).ToArray();
					else
						result = _dataRow.GetChildRows(relation).Select(row => new OutputContext(row, id)).ToArray();
				}

				// Items are numbered by final position, e.g. 3 sorted rows get Numbers 1, 2, 3 in
				// sorted order.
				for (int i = 0; i < result.Length; i++)
					result[i]._number = i + 1;

				return result;
			}

			private DataRelation FindRelation(string name)
			{
				// Prefers a child relation whose ContextId equals this context's id and whose Tag
				// equals the name, so lists with the same name under different parents stay apart;
				// otherwise falls back to the relation called name.
				foreach (DataRelation relation in _dataRow.Table.ChildRelations)
				{
					if (relation.ExtendedProperties.GetInt("ContextId") == _id && name == relation.ExtendedProperties.GetString("Tag"))
						return relation;
				}
				return _dataRow.Table.ChildRelations[name];
			}

			public IProcessContext GetObject(string name)
			{
				// Returns the first child row as a single item, or null when there are none; it
				// still uses up one id from the counter.
				int id = ++_counter;
				var result = _dataRow.GetChildRows(FindRelation(name)).Select(row => new OutputContext(row, id)).ToArray();

				for (int i = 0; i < result.Length; i++)
					result[i]._number = i + 1;

				if (result.Length == 0)
					return null;

				return result[0];
			}

			public string GetValue(string name, string format)
			{
				// Format is not applied here. A root context without a row gives null, and a
				// missing column gives the literal text Error, which is written into the document
				// as is.
				if (_dataRow == null)
					return null;

				if (!_dataRow.Table.Columns.Contains(name))
					return ("Error");

				// A DataRow indexer returns DBNull.Value rather than null for a database null; its
				// string is empty, which WriteRunText turns into zero lines.
				if (_dataRow[name] != null)
					return _dataRow[name].ToString();

				return null;
			}

			#endregion 
		}

		/// <summary>
		/// Common view of a data position: IsSingle means values can be read, IsList means "this"
		/// lists items, IsReadOnly turns off ApplyTo filtering, and Number is the item's position.
		/// </summary>
		private interface IProcessContext
		{
			bool IsSingle { get; }
			bool IsList { get; }
			bool IsReadOnly { get; }
			int Number { get; }

			IProcessContext[] Objects { get; }

			string GetValue(string name, string format);
			IProcessContext[] GetObjects(string name, string sort);
			IProcessContext GetObject(string name);
		}
	}
}
