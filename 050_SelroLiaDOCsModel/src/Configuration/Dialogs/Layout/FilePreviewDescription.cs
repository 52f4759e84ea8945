/*
 * Describes a file preview control, holding a local path, a link group GUID, a customization name,
 * a formula string and an array of link GUIDs. Each property becomes a child element of the
 * Control element after the base content, and only when it has a value, so reading into a new
 * instance leaves absent ones null or Guid.Empty. The GUID array is joined with the literal Object
 * on write and split back by TryParseGuidsArray, which derived descriptions reuse for their own
 * GUID lists.
 */
using System;
using System.Xml.Linq;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class FilePreviewDescription : ItemDescription
    {
        public const string FilePreviewString = "FilePreviewDescription";

        public const string LinkGroupGuidString = "LinkGroupGuid";

        public const string CustomizationNameCoreString = "CustomizationNameCore";

        public const string PathString = "Path";

        public const string LocalPathsOrFileObjectsFormulaString = "LocalPathsOrFileObjectsFormula";

        public const string AvailableLinksString = "AvailableLinks";

        /// <summary>
        /// Получает или задает значение пути к локальному файлу, если
        /// предполагается предварительный просмотр локального файла.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Получает или задает значение GUID группы связи.
        /// </summary>
        public Guid LinkGroupGuid { get; set; }

        /// <summary>
        /// Получает или задает значение внутреннего имени настройки, для которой создается
        /// предварительный просмотр файла.
        /// </summary>
        public string CustomizationNameCore { get; set; }

        public Guid[] AvailableLinks { get; set; }

        public string LocalPathsOrFileObjectsFormula { get; set; }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            if (!string.IsNullOrEmpty(Path))
            {
                element.Add(new XElement(PathString, Path));
            }

            if (LinkGroupGuid != Guid.Empty)
            {
                element.Add(new XElement(LinkGroupGuidString, LinkGroupGuid));
            }

            if (!string.IsNullOrEmpty(CustomizationNameCore))
            {
                element.Add(new XElement(CustomizationNameCoreString, CustomizationNameCore));
            }

            if (!string.IsNullOrEmpty(LocalPathsOrFileObjectsFormula))
            {
                element.Add(new XElement(LocalPathsOrFileObjectsFormulaString, LocalPathsOrFileObjectsFormula));
            }

            if (!AvailableLinks.IsNullOrEmpty())
            {
                // string.Join puts the separator only between items, so GUIDs g1 and g2 are
                // written as g1Objectg2 with no spaces or trailing separator.
                element.Add(new XElement(AvailableLinksString, string.Join<Guid>("Object", AvailableLinks)));
            }
        }

        internal protected override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement xElement in element.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case CustomizationNameCoreString:
                        {
                            // String properties take the raw element text, so an element that is
                            // present but empty sets an empty string rather than null.
                            CustomizationNameCore = xElement.Value;
                            break;
                        }

                    case PathString:
                        {
                            Path = xElement.Value;
                            break;
                        }

                    case LinkGroupGuidString:
                        {
                            if (Guid.TryParse(xElement.Value, out Guid guid))
                            {
                                LinkGroupGuid = guid;
                            }
                            break;
                        }

                    case LocalPathsOrFileObjectsFormulaString:
                        {
                            LocalPathsOrFileObjectsFormula = xElement.Value;
                            break;
                        }

                    case AvailableLinksString:
                        {
                            // If no GUID parses, the helper returns false and AvailableLinks keeps
                            // its current value.
                            if (TryParseGuidsArray(xElement.Value, out Guid[] guids))
                            {
                                AvailableLinks = guids;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Возвращает экземпляр XML-элемента в соответствии с типом
        /// дескриптора.
        /// </summary>
        /// <returns>Экземпляр XML-элемента.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, FilePreviewString));
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // The base copy runs even when the source is a different description type; the file
            // preview fields are copied only from this type or a subclass.
            if (!(description is FilePreviewDescription filePreview))
                return;

            LinkGroupGuid = filePreview.LinkGroupGuid;
            CustomizationNameCore = filePreview.CustomizationNameCore;
            Path = filePreview.Path;
            LocalPathsOrFileObjectsFormula = filePreview.LocalPathsOrFileObjectsFormula;
            // The array is assigned by reference, so after the copy both descriptions hold the
            // same array instance and edits to its elements show in both.
            AvailableLinks = filePreview.AvailableLinks;
        }

        /// <summary>
        /// Splits on Object first, then each piece on separator, keeping only the text after the
        /// last separator and adding it when it parses as a GUID. Example: g1Objectx,g2 yields the
        /// pieces g1 and x,g2, and from the second only g2 is parsed. Pieces that fail to parse are
        /// dropped; the result is true only when at least one GUID was found, and guids is never
        /// null, though it may be empty.
        /// </summary>
        protected static bool TryParseGuidsArray(string str, out Guid[] guids, char separator = ',')
        {
            var items = str.Split(new string[] { "Object" }, StringSplitOptions.RemoveEmptyEntries);
            var guidList = new System.Collections.Generic.List<Guid>();
            foreach (var item in items)
            {
                var elements = item.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if (elements.Length > 0 && Guid.TryParse(elements[elements.Length - 1], out var guid))
                    guidList.Add(guid);
            }

            guids = guidList.ToArray();

            return guidList.Count > 0;
        }
    }

}
