/*
 * Extends the file object preview description with two GUIDs: one for a link and one for a
 * predefined link preview. Each step defers to FileObjectPreviewDescription first, so its XML
 * element carries all inherited children and then these two, and CopyFrom copies the inherited
 * fields before these.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class LinkedFileObjectPreviewDescription : FileObjectPreviewDescription
    {
        /// <summary>
        /// Имя типа XML-элемента, соответствующего дескриптору.
        /// </summary>
        public const string LinkedFileObjectPreviewString = "LinkedFileObjectPreview";

        public const string LinkGuidString = "LinkGuid";

        public const string LinkPreviewGuidString = "LinkPreviewGuid";

        /// <summary>
        /// Получает или задает значение GUID связи.
        /// </summary>
        public Guid LinkGuid { get; set; }

        /// <summary>
        /// Получает или задает значение GUID предопределенного предпросмотра связи.
        /// </summary>
        public Guid LinkPreviewGuid { get; set; }

        /// <summary>
        /// Возвращает экземпляр XML-элемента в соответствии с типом
        /// дескриптора.
        /// </summary>
        /// <returns>Экземпляр XML-элемента.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, LinkedFileObjectPreviewString));
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Each GUID is written only when it is not Guid.Empty, so an unset GUID leaves no
            // child and reads back as Guid.Empty in a new instance.
            if (LinkGuid != Guid.Empty)
            {
                element.Add(new XElement(LinkGuidString, LinkGuid));
            }

            if (LinkPreviewGuid != Guid.Empty)
            {
                element.Add(new XElement(LinkPreviewGuidString, LinkPreviewGuid));
            }
        }

        internal protected override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // The inherited readers have already walked the same children; this loop picks out
            // only the two link names and ignores the rest.
            foreach (XElement xElement in element.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case LinkGuidString:
                        {
                            // A value that does not parse as a GUID leaves the property unchanged.
                            if (Guid.TryParse(xElement.Value, out Guid guid))
                            {
                                LinkGuid = guid;
                            }

                            break;
                        }

                    case LinkPreviewGuidString:
                        {
                            if (Guid.TryParse(xElement.Value, out Guid guid))
                            {
                                LinkPreviewGuid = guid;
                            }

                            break;
                        }
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // A source of another type stops here after the inherited copy, leaving both GUIDs as
            // they were.
            if (!(description is LinkedFileObjectPreviewDescription previewMicrosoftExcel))
                return;

            LinkGuid = previewMicrosoftExcel.LinkGuid;
            LinkPreviewGuid = previewMicrosoftExcel.LinkPreviewGuid;
        }
    }
}
