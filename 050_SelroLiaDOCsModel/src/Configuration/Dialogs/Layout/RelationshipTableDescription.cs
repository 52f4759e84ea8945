/*
 * Holds the settings for a control element typed RelationshipTable: separate column and row
 * reference Guids, filters and parameters, link Guids between them, intermediate object settings,
 * display flags and table owner links. FillXmlElement writes each setting only when it differs
 * from its default, partly directly and partly through the base helpers AddStringXmlElement,
 * AddGuidXmlElement and AddBooleanXmlElement. ReadXmlElement hands each child to ReadProperty,
 * which matches it by name. The public PropertyName constants are the element names, so reading
 * and writing share one list.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class RelationshipTableDescription : ItemDescription
    {
        /// <summary>
        /// Type attribute value that marks the control element as this kind of item.
        /// </summary>
        public const string RelationshipTableString = "RelationshipTable";

        /// <summary>
        /// These are the child element names. Several string values differ from the names of both
        /// the constant and the property; TableOwnerReferencePropertyName, for example, is stored
        /// as TableOwnerReferenceGuid, so always use the constants.
        /// </summary>
        public const string ColumnReferenceGuidPropertyName = "ColumnReferenceGuid";
        public const string ColumnFilterStringPropertyName = "ColumnFilterString";
        public const string ColumnParametersStringPropertyName = "ColumnParametersString";
                
        public const string RowReferenceGuidPropertyPropertyName = "RowReferenceGuid";
        public const string RowFilterStringPropertyName = "RowFilterString";
        public const string RowParametersStringPropertyName = "RowParametersString";

        public const string ColumnToRowLinkGuidPropertyName = "ColumnToRowLinkGuid";

        public const string RelationshipImplementationTypePropertyName = "RelationshipImplementationType";

        public const string ColumnToIntermediateLinkGuidPropertyName = "ColumnToIntermediateLinkGuid";
        public const string RowToIntermediateLinkGuidPropertyName = "RowToIntermediateLinkGuid";
        public const string IntermediateObjectParameterGuidPropertyName = "IntermediateObjectParameterGuid";
        public const string IntermediateObjectReferenceGuidPropertyName = "IntermediateObjectReferenceGuid";
        public const string IntermediateObjectOwnerParameterGuidPropertyName = "IntermediateObjectOwnerParameterGuid";
        public const string IntermediateObjectCellFillMethodPropertyName = "IntermediateObjectCellFillMethod";

        /// <summary>
        /// The stored element name ends in String, while the constant and property names do not;
        /// the XML uses the string value.
        /// </summary>
        public const string CalculatingIntermediateObjectParameterFormulaPropertyName = "CalculatingIntermediateObjectParameterFormulaString";

        public const string ShowSummaryValueRowPropertyName = "ShowSummaryValueRow";
        public const string ShowSummaryValueColumnPropertyName = "ShowSummaryValueColumn";

        public const string ShowClassIconRowPropertyName = "ShowClassIconRow";
        public const string ShowClassIconColumnPropertyName = "ShowClassIconColumn";

        public const string TableOwnerReferencePropertyName = "TableOwnerReferenceGuid";
        public const string TableOwnerToColumnLinkPropertyName = "TableOwnerToColumnLinkGuid";
        public const string TableOwnerToRowLinkPropertyName = "TableOwnerToRowLinkGuid";

        public Guid ColumnReference { get; set; }
        public string ColumnFilter { get; set; }
        public string ColumnParameters { get; set; }        

        public Guid RowReference { get; set; }
        public string RowFilter { get; set; }
        public string RowParameters { get; set; }

        /// <summary>
        /// Zero is the default and is not written. Any text that is not an integer resets it to
        /// zero on read rather than keeping the old value.
        /// </summary>
        public int RelationshipImplementationType { get; set; }

        public Guid ColumnToRowLink { get; set; }
        public Guid ColumnToIntermediateLink { get; set; }
        public Guid RowToIntermediateLink { get; set; }
        public Guid IntermediateObjectReference { get; set; }
        /// <summary>
        /// Follows the same rule as RelationshipImplementationType: zero is not written, and
        /// unparsable text reads back as zero.
        /// </summary>
        public int IntermediateObjectCellFillMethod { get; set; }
        public Guid IntermediateObjectParameter { get; set; }
        public Guid IntermediateObjectOwnerParameter { get; set; }

        public string CalculatingIntermediateObjectParameterFormula { get; set; }
        
        public bool ShowSummaryValueRow { get; set; }
        public bool ShowSummaryValueColumn { get; set; }

        public bool ShowClassIconRow { get; set; }
        public bool ShowClassIconColumn { get; set; }

        public Guid TableOwnerReference { get; set; }
        public Guid TableOwnerToColumnLink { get; set; }
        public Guid TableOwnerToRowLink { get; set; }

        /// <summary>
        /// Delegates each child to ReadProperty after the base reader has run.
        /// </summary>
        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // The null check comes after the base call, so it guards only the loop over children.
            if (element == null)
                return;

            // Each child is handled on its own, so unknown names and unparsable values are skipped
            // without stopping the loop.
            foreach (XElement child in element.Elements())
                ReadProperty(child);
        }

        /// <summary>
        /// Writes the base content first, then each setting that differs from its default. For
        /// example, with only ColumnReference set, a single ColumnReferenceGuid child follows the
        /// base content.
        /// </summary>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Guid.Empty means the reference is unset, and nothing is written for it.
            if (ColumnReference != Guid.Empty)
                element.Add(new XElement(ColumnReferenceGuidPropertyName, ColumnReference));

            if (!string.IsNullOrEmpty(ColumnFilter))
                element.Add(new XElement(ColumnFilterStringPropertyName, ColumnFilter));

            if (!string.IsNullOrEmpty(ColumnParameters))
                element.Add(new XElement(ColumnParametersStringPropertyName, ColumnParameters));

            if (RowReference != Guid.Empty)
                element.Add(new XElement(RowReferenceGuidPropertyPropertyName, RowReference));

            if (!string.IsNullOrEmpty(RowFilter))
                element.Add(new XElement(RowFilterStringPropertyName, RowFilter));

            if (!string.IsNullOrEmpty(RowParameters))
                element.Add(new XElement(RowParametersStringPropertyName, RowParameters));

            if (ColumnToRowLink != Guid.Empty)
                element.Add(new XElement(ColumnToRowLinkGuidPropertyName, ColumnToRowLink));

            // Example: a type of 1 adds
            // <RelationshipImplementationType>1</RelationshipImplementationType>; 0 adds nothing.
            if (RelationshipImplementationType != 0)
                element.Add(new XElement(RelationshipImplementationTypePropertyName, RelationshipImplementationType));

            if (ColumnToIntermediateLink != Guid.Empty)
                element.Add(new XElement(ColumnToIntermediateLinkGuidPropertyName, ColumnToIntermediateLink));

            if (RowToIntermediateLink != Guid.Empty)
                element.Add(new XElement(RowToIntermediateLinkGuidPropertyName, RowToIntermediateLink));

            if (IntermediateObjectParameter != Guid.Empty)
                element.Add(new XElement(IntermediateObjectParameterGuidPropertyName, IntermediateObjectParameter));

            if (IntermediateObjectCellFillMethod != 0)
                element.Add(new XElement(IntermediateObjectCellFillMethodPropertyName, IntermediateObjectCellFillMethod));

            // The remaining settings are written through base class helpers. Each receives the
            // element, the value and the element name, plus a string validator or a boolean
            // default where one applies.
            AddStringXmlElement(
                element,
                CalculatingIntermediateObjectParameterFormula,
                CalculatingIntermediateObjectParameterFormulaPropertyName,
                DefaultStringIsNullOrEmptyValidator);

            AddGuidXmlElement(element, IntermediateObjectReference, IntermediateObjectReferenceGuidPropertyName);
            AddGuidXmlElement(element, IntermediateObjectOwnerParameter, IntermediateObjectOwnerParameterGuidPropertyName);

            // false is passed as the default for each display flag, the same as the property's own
            // default of false.
            AddBooleanXmlElement(element, ShowSummaryValueRow, ShowSummaryValueRowPropertyName, false);
            AddBooleanXmlElement(element, ShowSummaryValueColumn, ShowSummaryValueColumnPropertyName, false);

            AddBooleanXmlElement(element, ShowClassIconRow, ShowClassIconRowPropertyName, false);
            AddBooleanXmlElement(element, ShowClassIconColumn, ShowClassIconColumnPropertyName, false);

            AddGuidXmlElement(element, TableOwnerReference, TableOwnerReferencePropertyName);
            AddGuidXmlElement(element, TableOwnerToColumnLink, TableOwnerToColumnLinkPropertyName);
            AddGuidXmlElement(element, TableOwnerToRowLink, TableOwnerToRowLinkPropertyName);
        }

        /// <summary>
        /// Creates the bare control element with the RelationshipTable type attribute, which
        /// FillXmlElement then fills.
        /// </summary>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(
                ControlString,
                new XAttribute(
                    TypeString,
                    RelationshipTableString));
        }

        /// <summary>
        /// Sets one property from one child, chosen by local name. For Guid and bool children, a
        /// parsed value is assigned and the method returns; unparsable text falls to break and
        /// leaves the property unchanged. Both exits end the method because nothing follows the
        /// switch. String children take the text as is.
        /// </summary>
        private void ReadProperty(XElement e)
        {
            string name = e.Name.LocalName;
            switch (name)
            {
                // Example: the text "not-a-guid" fails TryParse, so ColumnReference keeps its
                // previous value.
                case ColumnReferenceGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var columnReference))
                    {
                        ColumnReference = columnReference;
                        return;
                    }
                    break;
                }

                case ColumnFilterStringPropertyName:
                {
                    ColumnFilter = e.Value;
                    return;
                }

                case ColumnParametersStringPropertyName:
                {
                    ColumnParameters = e.Value;
                    return;
                }

                case RowReferenceGuidPropertyPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var rowReference))
                    {
                        RowReference = rowReference;
                        return;
                    }
                    break;
                }

                case RowFilterStringPropertyName:
                {
                    RowFilter = e.Value;
                    return;
                }

                case RowParametersStringPropertyName:
                {
                    RowParameters = e.Value;
                    return;
                }

                // Unlike the Guid cases, a failed parse assigns zero, so "abc" sets
                // RelationshipImplementationType to 0 even if it held 2.
                case RelationshipImplementationTypePropertyName:
                {
                    RelationshipImplementationType = int.TryParse(e.Value, out int val) ? val : 0;
                    return;
                }

                case ColumnToRowLinkGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var columnToRowLink))
                    {
                        ColumnToRowLink = columnToRowLink;
                        return;
                    }

                    break;
                }

                case ColumnToIntermediateLinkGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var columnToIntermediateLink))
                    {
                        ColumnToIntermediateLink = columnToIntermediateLink;
                        return;
                    }

                    break;
                }

                // The local columnToIntermediateLink is only the parsed value; it is assigned to
                // RowToIntermediateLink.
                case RowToIntermediateLinkGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var columnToIntermediateLink))
                    {
                        RowToIntermediateLink = columnToIntermediateLink;
                        return;
                    }

                    break;
                }
                
                // The braces give each case its own scope, which lets several cases reuse the
                // variable name result.
                case IntermediateObjectParameterGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var result))
                    {
                        IntermediateObjectParameter = result;
                        return;
                    }
                    break;
                }

                case IntermediateObjectReferenceGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var result))
                    {
                        IntermediateObjectReference = result;
                        return;
                    }
                    break;
                }

                case IntermediateObjectOwnerParameterGuidPropertyName:
                {
                    if (Guid.TryParse(e.Value, out var result))
                    {
                        IntermediateObjectOwnerParameter = result;
                        return;
                    }
                    break;
                }

                case IntermediateObjectCellFillMethodPropertyName:
                {
                    IntermediateObjectCellFillMethod = int.TryParse(e.Value, out int val) ? val : 0;
                    return;
                }

                case CalculatingIntermediateObjectParameterFormulaPropertyName:
                {
                    CalculatingIntermediateObjectParameterFormula = e.Value;
                    return;
                }

                // bool.TryParse ignores case, so it accepts the "true" or "false" written on save
                // as well as any capitalised form.
                case ShowSummaryValueRowPropertyName:
                {
                    if (bool.TryParse(e.Value, out var showSummaryValueRow))
                    {
                        ShowSummaryValueRow = showSummaryValueRow;
                        return;
                    }

                    break;
                }

                case ShowSummaryValueColumnPropertyName:
                {
                    if (bool.TryParse(e.Value, out var showSummaryValueColumn))
                    {
                        ShowSummaryValueColumn = showSummaryValueColumn;
                        return;
                    }

                    break;
                }

                case ShowClassIconRowPropertyName:
                {
                    if (bool.TryParse(e.Value, out var showClassIconRow))
                    {
                        ShowClassIconRow = showClassIconRow;
                        return;
                    }

                    break;
                }

                case ShowClassIconColumnPropertyName:
                {
                    if (bool.TryParse(e.Value, out var showClassIconColumn))
                    {
                        ShowClassIconColumn = showClassIconColumn;
                        return;
                    }

                    break;
                }

                case TableOwnerReferencePropertyName:
                {
                    if (Guid.TryParse(e.Value, out Guid tableOwnerReference))
                    {
                        TableOwnerReference = tableOwnerReference;
                        return;
                    }

                    break;
                }

                case TableOwnerToColumnLinkPropertyName:
                {
                    if (Guid.TryParse(e.Value, out Guid tableOwnerToColumnLink))
                    {
                        TableOwnerToColumnLink = tableOwnerToColumnLink;
                        return;
                    }

                    break;
                }

                // This case assigns and then breaks instead of returning; the outcome is the same
                // because the switch is the last statement.
                case TableOwnerToRowLinkPropertyName:
                {
                    if (Guid.TryParse(e.Value, out Guid tableOwnerToRowLink))
                        TableOwnerToRowLink = tableOwnerToRowLink;

                    break;
                }
            }
        }
    }
}
