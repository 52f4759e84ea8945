/*
 * Base for variables whose value is an object, or an array of objects, looked up in the server
 * model rather than stored directly. It keeps the current value and a null flag and sends every
 * assignment through the subclass hook ConvertValueOnSet. It persists the value to XML as GUID
 * keys from GetObjectKey, which GetObjectByKey turns back into objects on reading. IsArray chooses
 * between one text key and a sequence of Item elements, and AllowNullValue decides whether
 * unresolved array keys leave a null entry.
 */
using System;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    using System.Globalization;
    using System.Xml;

    public abstract class ReferenceVariable : Variable, IReferenceVariable
    {
        /// <summary>
        /// True when the variable has no value; SetValue and SetDefaultValue keep it in step with
        /// _value, but ReadXml can set it from the Null attribute on its own.
        /// </summary>
        private bool _isNull;

        private object _value;

        #region Конструкторы

        protected ReferenceVariable()
        {
            // Every new variable starts in the null state.
            SetDefaultValue();
        }

        protected ReferenceVariable(ReferenceVariable source)
            : base(source)
        {
            _isNull = source._isNull;
            _value = source._value;
            // Copied through the virtual property, so subclasses that pin ReferenceGuid ignore the
            // source value.
            ReferenceGuid = source.ReferenceGuid;
        }

        #endregion

        #region Реализации абстрактных методов

        public override void SetDefaultValue()
        {
            _isNull = true;
            _value = null;
        }

        public override bool AllowNullValue => true;

        public override bool IsNull => _isNull;

        protected override object GetValue()
        {
            return _value;
        }

        protected override void SetValue(object value)
        {
            // If conversion throws, neither field has changed yet, so the old value stays in
            // place.
            _value = ConvertValueOnSet(value);
            // An empty array counts as non-null, since only a null reference sets the flag.
            _isNull = _value == null;
        }

        #endregion

        #region Свойства

        public virtual Guid ReferenceGuid { get; set; }

        #endregion

        #region Сериализация

        protected sealed override void ReadXml(XmlReader reader)
        {
            SetDefaultValue();

            // Only the exact text of true.ToString(), "True", marks the variable null; a missing
            // attribute means not null.
            _isNull = reader.GetAttribute("Null") == true.ToString();
            // A missing Reference attribute yields the empty GUID; a malformed one throws here,
            // outside the try block.
            ReferenceGuid = reader.GetAttribute("Reference") != null ? new Guid(reader.GetAttribute("Reference")) : Guid.Empty;

            // Captured before ReadStartElement moves past the start tag; an empty element has no
            // end tag, so the early return skips ReadEndElement.
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            // Any exception while parsing or resolving keys is swallowed, keeping whatever was
            // assigned before it.
            try
            {
                if (!IsArray)
                {
                    // A single value is the element's text content parsed as a GUID; a key that
                    // does not resolve marks the variable null.
                    Guid variableKey = new Guid(reader.ReadContentAsString());

                    object variableObject = GetObjectByKey(variableKey);
                    if (variableObject != null)
                    {
                        _value = variableObject;
                    }
                    else
                    {
                        _isNull = true;
                    }
                }
                else
                {
                    var list = new System.Collections.Generic.List<object>();
                    bool hasNull = false;

                    // Each Item child holds one GUID; for example, three items with one unknown
                    // key give a two-element array, or three elements with a trailing null when
                    // AllowNullValue is true.
                    while (reader.IsStartElement("Item"))
                    {
                        Guid variableKey = new Guid(reader.ReadElementString());

                        object variableObject = GetObjectByKey(variableKey);
                        if (variableObject != null)
                        {
                            list.Add(variableObject);
                        }
                        else
                        {
                            hasNull = true;
                        }
                    }

                    if (hasNull && AllowNullValue)
                    {
                        list.Add(null);
                    }

                    // With no resolved items and no null entry, the value and the flag stay as set
                    // from the attributes.
                    if (list.Count > 0)
                    {
                        _value = list.ToArray();
                        _isNull = false;
                    }
                }
            }
            catch { }

            reader.ReadEndElement();
        }

        protected sealed override void WriteXml(XmlWriter writer)
        {
            // A null variable writes only its attributes and no content.
            if (_isNull)
            {
                writer.WriteAttributeString("Null", true.ToString());
                writer.WriteAttributeString("Reference", Convert.ToString(ReferenceGuid, CultureInfo.InvariantCulture));
                return;
            }

            writer.WriteAttributeString("Reference", Convert.ToString(ReferenceGuid, CultureInfo.InvariantCulture));

            if (!IsArray)
            {
                object variableObject = _value;

                // Written as element text; subclasses return the empty GUID for an object of the
                // wrong type.
                writer.WriteValue(Convert.ToString(GetObjectKey(variableObject), CultureInfo.InvariantCulture));
            }
            else
            {
                // Each element becomes an Item child, including null entries, which the subclasses
                // shown map to the empty GUID.
                if (_value is System.Collections.IEnumerable collection)
                {
                    foreach (object variableObject in collection)
                    {
                        writer.WriteElementString("Item", Convert.ToString(GetObjectKey(variableObject), CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        #endregion

        #region Абстрактные методы

        /// <summary>
        /// Turns an assigned value into the stored form; returning null marks the variable null.
        /// </summary>
        protected abstract object ConvertValueOnSet(object value);

        /// <summary>
        /// Resolves a stored GUID; returning null signals an unresolved key to ReadXml.
        /// </summary>
        protected abstract object GetObjectByKey(Guid variableKey);

        /// <summary>
        /// Gives the GUID to store for one object or array element.
        /// </summary>
        protected abstract Guid GetObjectKey(object variableObject);

        #endregion
    }
}
