/*
 * Describes an image control of a dialog and writes it to and reads it from an XML control element
 * of type Image. It holds either a System.Drawing image or its raw bytes, plus an alignment value
 * and a size mode. Image and ImageSource clear each other when given a real value, so at most one
 * of them is serialized. Alignment and size mode are written only when they differ from the
 * constructor defaults of 1 and Clip.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class ImageDescription : ItemDescription
    {
        public const string ImageTypeString = "Image";
        public const string ImageString = "Image";
        public const string ImageSourceString = "ImageSource";
        public const string PictureAlignmentString = "PictureAlignment";
        public const string SizeModeString = "SizeMode";
        private Image _image;
        private Byte[] _imageSource;

        public ImageDescription()
        {
            PictureAlignment = 1;
            SizeMode = PictureSizeMode.Clip;
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                if (this._image == value)
                    return;

                this._image = value;
                this._imageSource = null;
            }
        }

        /// <summary>
        /// Null or empty bytes over an already empty source are ignored and leave Image alone;
        /// anything else replaces the bytes and drops the Image.
        /// </summary>
        public Byte[] ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (_imageSource.IsNullOrEmpty() && value.IsNullOrEmpty())
                    return;

                _imageSource = value;
                _image = null;
            }
        }

        public Int32 PictureAlignment { get; set; }

        public PictureSizeMode SizeMode { get; set; }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ImageTypeString));
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // The image is converted to Base64 text only on Windows, and an empty conversion
            // result writes nothing.
            if (Image != null && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string value = Extensions.ConvertToString64(Image);
                if (!String.IsNullOrEmpty(value))
                    element.Add(new XElement(ImageString, value));
            }

            if (!ImageSource.IsNullOrEmpty())
                element.Add(new XElement(ImageSourceString, Convert.ToBase64String(ImageSource)));


            // Reading leaves a property untouched when its element is absent, so a new instance
            // read from this XML gets 1 and Clip back from the constructor.
            if (PictureAlignment != 1)
                element.Add(new XElement(PictureAlignmentString, PictureAlignment));

            if (SizeMode != PictureSizeMode.Clip)
                element.Add(new XElement(SizeModeString, SizeMode));
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement xmlElement in element.Elements())
            {
                switch (xmlElement.Name.LocalName)
                {
                    // On other platforms the Image element is skipped entirely; invalid Base64 in
                    // ImageSource makes FromBase64String throw, while alignment or size mode text
                    // that fails to parse is ignored.
                    case ImageString:
                        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            break;

                        Image = Extensions.ConvertFromString64(xmlElement.Value);
                        break;

                    case ImageSourceString:
                        ImageSource = Convert.FromBase64String(xmlElement.Value);
                        break;

                    case PictureAlignmentString:
                        if (!Int32.TryParse(xmlElement.Value, out int intValue))
                            break;
                        this.PictureAlignment = intValue;
                        break;

                    case SizeModeString:
                        if (Enum.TryParse(xmlElement.Value, out PictureSizeMode value))
                            this.SizeMode = value;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies both the image object and ImageSource as held by the source item.
        /// </summary>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);
            ImageDescription prm = description as ImageDescription;
            // A source of another type gets only the base copy.
            if (prm == null)
                return;
            // The fields are assigned directly, because the setters would clear each other; the
            // Image reference is shared with the source, not cloned.
            this._image = prm._image;
            this._imageSource = prm._imageSource;
            this.PictureAlignment = prm.PictureAlignment;
            this.SizeMode = prm.SizeMode;
        }
    }
}
