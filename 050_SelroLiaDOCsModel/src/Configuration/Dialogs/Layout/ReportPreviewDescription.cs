/*
 * Describes a report preview control, extending the file object preview with an automatic preview
 * flag and a list of report GUIDs. It writes its Control element under its own Type name and
 * appends its children after all inherited ones. Reading and copying also run only after the base
 * classes have handled their part.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class ReportPreviewDescription : FileObjectPreviewDescription
    {
        /// <summary>
        /// Имя типа XML-элемента, соответствующего дескриптору.
        /// </summary>
        public const string ReportPreviewString = "ReportPreview";

        public const string AutoPreviewString = "AutoPreview";

        public const string AvailableReportsString = "AvailableReports";

        public bool AutoPreview { get; set; }

        public Guid[] AvailableReports { get; set; }

        /// <summary>
        /// Возвращает экземпляр XML-элемента в соответствии с типом
        /// дескриптора.
        /// </summary>
        /// <returns>Экземпляр XML-элемента.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ReportPreviewString));
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Only a true flag is written; an absent element leaves AutoPreview false on a new
            // instance.
            if (AutoPreview)
            {
                element.Add(new XElement(AutoPreviewString, AutoPreview));
            }

            if (!AvailableReports.IsNullOrEmpty())
            {
                // The GUIDs are joined with "Object", the separator TryParseGuidsArray splits on.
                element.Add(new XElement(AvailableReportsString, string.Join<Guid>("Object", AvailableReports)));
            }
        }

        internal protected override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement xElement in element.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case AutoPreviewString:
                        {
                            if (bool.TryParse(xElement.Value, out bool value))
                            {
                                AutoPreview = value;
                            }

                            break;
                        }

                    case AvailableReportsString:
                    {
                        // Uses the base helper, so pieces that fail to parse are dropped, and a
                        // list where every piece fails leaves AvailableReports unchanged.
                        if (TryParseGuidsArray(xElement.Value, out Guid[] guids))
                            AvailableReports = guids;

                        break;
                    }
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (!(description is ReportPreviewDescription reportPreview))
                return;

            AutoPreview = reportPreview.AutoPreview;

            // A null or empty source list is not copied, so the target keeps whatever
            // AvailableReports it had; otherwise ToArray gives the target its own array, unlike
            // AvailableLinks in the base copy.
            if (!reportPreview.AvailableReports.IsNullOrEmpty())
                AvailableReports = reportPreview.AvailableReports.ToArray();
        }
    }
}
