/*
 * Describes a preview control for file objects, adding three flags, two object GUIDs, a window
 * type and a dynamic preview flag to the inherited file preview settings. Writing calls the base
 * first and then adds one child element per property. Reading lets the base scan the children for
 * its own names and then scans them again for the names declared here, ignoring all others.
 * IsAutoPreviewPanelVisible, IsAsyncModeSupported, IsParametricPreview and ReferenceObjectGuid are
 * written only when set, while the window type, DataModelObjectGuid and UseDynamicPreview are
 * always written; on read a missing child leaves its property at its current value.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class FileObjectPreviewDescription : FilePreviewDescription
    {
        public const string FileObjectPreviewString = "FileObjectPreview";
        
        public const string IsAutoPreviewPanelVisibleString = "IsAutoPreviewPanelVisible";

        public const string IsAsyncModeSupportedString = "IsAsyncModeSupported";

        public const string IsParametricPreviewString = "IsParametricPreview";

        public const string ReferenceObjectGuidString = "ReferenceObjectGuid";

        public const string SelroLiaCadWindowTypeString = "SelroLiaCadWindowType";

        public const string UseDynamicPreviewString = "UseDynamicPreview";

        public const string DataModelObjectGuidString = "DataModelObjectGuid";

        public bool IsAutoPreviewPanelVisible { get; set; }

        public bool IsAsyncModeSupported { get; set; }

        public bool IsParametricPreview { get; set; }

        public Guid ReferenceObjectGuid { get; set; }

        public SelroLiaCadWindowType SelroLiaCadWindowType { get; set; }

        public bool UseDynamicPreview { get; set; }

        public Guid DataModelObjectGuid { get; set; }

        /// <summary>
        /// Возвращает экземпляр XML-элемента в соответствии с типом
        /// дескриптора.
        /// </summary>
        /// <returns>Экземпляр XML-элемента.</returns>
        protected override XElement GetXmlElementInstance()
        {
            // Same Control element shape as the base, but the Type attribute carries this kind's
            // name so a reader can tell the kinds apart.
            return new XElement(ControlString, new XAttribute(TypeString, FileObjectPreviewString));
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // False flags are omitted; this round-trips only because reading into a new instance
            // leaves an absent flag at its default false.
            if (IsAutoPreviewPanelVisible)
                element.Add(new XElement(IsAutoPreviewPanelVisibleString, IsAutoPreviewPanelVisible));

            if (IsAsyncModeSupported)
            {
                element.Add(new XElement(IsAsyncModeSupportedString, IsAsyncModeSupported));
            }

            if (IsParametricPreview)
            {
                element.Add(new XElement(IsParametricPreviewString, IsParametricPreview));
            }

            // An empty GUID is omitted and reads back as Guid.Empty, the property's default, on a
            // new instance.
            if (ReferenceObjectGuid != Guid.Empty)
                element.Add(new XElement(ReferenceObjectGuidString, ReferenceObjectGuid));

            // The enum goes out as its ToString text, a member name or a number for an undefined
            // value, and both forms parse back on read.
            element.Add(new XElement(SelroLiaCadWindowTypeString, SelroLiaCadWindowType));

            // Written even when it equals Guid.Empty, unlike ReferenceObjectGuid above.
            element.Add(new XElement(DataModelObjectGuidString, DataModelObjectGuid));

            element.Add(new XElement(UseDynamicPreviewString, UseDynamicPreview));
        }

        /// <summary>
        /// Reads the properties back from the XML element.
        /// </summary>
        internal protected override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // The base ReadXmlElement has already scanned these same children for its own names;
            // this pass picks out only the names declared here, so each level of the hierarchy
            // reads the children once.
            foreach (XElement xElement in element.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case IsAutoPreviewPanelVisibleString:
                        {
                            // bool.TryParse accepts the true or false text that LINQ to XML writes
                            // for a bool, ignoring case; any other text leaves the property
                            // untouched.
                            if (bool.TryParse(xElement.Value, out bool value))
                                IsAutoPreviewPanelVisible = value;

                            break;
                        }

                    case IsAsyncModeSupportedString:
                        {
                            if (bool.TryParse(xElement.Value, out bool value))
                            {
                                IsAsyncModeSupported = value;
                            }

                            break;
                        }

                    case IsParametricPreviewString:
                        {
                            if (bool.TryParse(xElement.Value, out bool value))
                            {
                                IsParametricPreview = value;
                            }

                            break;
                        }

                    case ReferenceObjectGuidString:
                        {
                            if (Guid.TryParse(xElement.Value, out Guid guid))
                                ReferenceObjectGuid = guid;

                            break;
                        }

                    case SelroLiaCadWindowTypeString:
                        {
                            // The second argument makes the name match ignore case; text that does
                            // not parse keeps the current window type.
                            if (Enum.TryParse(xElement.Value, true, out SelroLiaCadWindowType type))
                                SelroLiaCadWindowType = type;

                            break;
                        }

                    case DataModelObjectGuidString:
                        {
                            if (Guid.TryParse(xElement.Value, out Guid guid))
                                DataModelObjectGuid = guid;

                            break;
                        }

                    case UseDynamicPreviewString:
                    {
                        if (bool.TryParse(xElement.Value, out bool useDynamicPreview))
                        {
                            UseDynamicPreview = useDynamicPreview;
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every property, including IsParametricPreview.
        /// </summary>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // When the source is only a base description, the base copy above still runs and this
            // type's properties are left as they were.
            if (!(description is FileObjectPreviewDescription fileObjectPreview))
                return;

            IsAutoPreviewPanelVisible = fileObjectPreview.IsAutoPreviewPanelVisible;
            IsAsyncModeSupported = fileObjectPreview.IsAsyncModeSupported;
            IsParametricPreview = fileObjectPreview.IsParametricPreview;
            ReferenceObjectGuid = fileObjectPreview.ReferenceObjectGuid;
            SelroLiaCadWindowType = fileObjectPreview.SelroLiaCadWindowType;
            UseDynamicPreview = fileObjectPreview.UseDynamicPreview;
            DataModelObjectGuid = fileObjectPreview.DataModelObjectGuid;
        }
    }
}
