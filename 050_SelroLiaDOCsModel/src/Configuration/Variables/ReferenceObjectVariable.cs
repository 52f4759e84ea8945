/*
 * Holds a single reference object as a configuration variable value, resolving ids, GUIDs and
 * names through a Reference created from the catalog on first use and then cached, and storing the
 * object's system GUID in XML.
 */
using System;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceObjectVariable : ReferenceVariable
    {
        /// <summary>
        /// Cache filled by GetReference; the copy constructor does not carry it over.
        /// </summary>
        private Reference _reference;

        public ReferenceObjectVariable()
        {
        }

        public ReferenceObjectVariable(ReferenceObjectVariable source)
            : base(source)
        {
        }

        #region Свойства

        public override Type Type => typeof(ReferenceObject);

        #endregion

        #region Реализации абстрактных методов

        protected override object GetObjectByKey(Guid variableKey)
        {
            return GetReference()?.Find(variableKey);
        }

        protected override Guid GetObjectKey(object variableObject)
        {
            return variableObject is ReferenceObject referenceObject ? referenceObject.SystemFields.Guid : Guid.Empty;
        }

        protected override object ConvertValueOnSet(object value)
        {
            // Null passes through, so the base class marks the variable null.
            if (value == null || value is ReferenceObject)
                return value;

            if (ReferenceGuid != Guid.Empty)
            {
                Reference reference = GetReference();

                if (reference != null)
                {
                    if (value is int id)
                        return reference.Find(id);
                    if (value is Guid guid)
                        return reference.Find(guid);
                    // A string in GUID format is searched by GUID; any other string is searched by
                    // name.
                    if (value is string name)
                    {
                        if (Guid.TryParse(name, out guid))
                            return reference.Find(guid);

                        return reference.Find(name);
                    }
                }
            }

            // Also reached when ReferenceGuid is empty or no reference could be created.
            throw new InvalidOperationException();
        }

        public override Variable Clone()
        {
            return new ReferenceObjectVariable(this);
        }

        #endregion

        /// <summary>
        /// Once built, the reference is kept even if ReferenceGuid changes later; a failed catalog
        /// lookup is not cached and is retried on each call.
        /// </summary>
        private Reference GetReference()
        {
            if (_reference != null)
                return _reference;

            ReferenceInfo referenceInfo = Variables.Connection.ReferenceCatalog.Find(ReferenceGuid);
            if (referenceInfo == null)
                return null;

            _reference = referenceInfo.CreateReference();

            return _reference;
        }
    }
}
