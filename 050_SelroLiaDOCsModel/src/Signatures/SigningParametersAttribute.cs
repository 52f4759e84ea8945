/*
 * Class object attribute that stores the signing parameter guids as one string, read from and
 * written to XML as element text. It is a system attribute with a fixed caption and cannot be
 * renamed or removed. Setting Value calls SetModified only when the string actually changes.
 */
using System;
using System.Xml;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    [Obsolete("Use ClassObject.GetSigningParametersInfo()")]
    public class SigningParametersAttribute : ClassObjectAttribute
    {
        private string _parameterGuids;

        public override string Caption
        {
            get => Texts.SigningParameters;
            set => throw new NotSupportedException();
        }

        public override bool IsSystem => true;

        public override bool CanChangeCaption => false;

        public override bool CanRemove => false;

        /// <summary>
        /// Throws when read-only. A value that is not a string, null included, is ignored, so Value
        /// cannot be cleared through this setter.
        /// </summary>
        public override object Value
        {
            get => _parameterGuids;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException(Strings.Messages.ClassObjectAttributeIsReadOnlyError);
                }

                if (!(value is string guidString))
                {
                    return;
                }

                if (_parameterGuids == guidString)
                {
                    return;
                }

                _parameterGuids = guidString;

                SetModified();
            }
        }

        protected override void ReadXml(XmlReader reader)
        {
            // IsEmptyElement must be read before ReadStartElement moves past the tag. An empty
            // element has no content and no end tag to read, and the guid string is left
            // unchanged.
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement)
            {
                return;
            }

            _parameterGuids = reader.ReadContentAsString();
            reader.ReadEndElement();
        }

        protected override void WriteXml(XmlWriter writer)
        {
            // Writes no text when the guids are null or empty.
            if (string.IsNullOrEmpty(_parameterGuids))
            {
                return;
            }

            writer.WriteValue(_parameterGuids);
        }

        public override ClassObjectAttribute Clone()
        {
            return new SigningParametersAttribute()
            {
                _parameterGuids = _parameterGuids,
            };
        }
    }
}
