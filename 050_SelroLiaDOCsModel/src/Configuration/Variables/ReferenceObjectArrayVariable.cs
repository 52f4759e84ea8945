/*
 * Holds an array of reference objects as a configuration variable value. Assigned ids, GUIDs,
 * names, mixed items or a comma-separated string are resolved through a Reference that is created
 * from the catalog entry for ReferenceGuid on first use and then cached in the instance. Stored
 * keys are the objects' system GUIDs, which the base XML reader resolves back through the same
 * cached reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceObjectArrayVariable : ReferenceVariable
    {
        /// <summary>
        /// Filled by GetReference on first use and reused afterwards; the copy constructor does not
        /// copy it, so a clone builds its own.
        /// </summary>
        private Reference _reference;

        public ReferenceObjectArrayVariable()
        {
        }

        public ReferenceObjectArrayVariable(ReferenceObjectArrayVariable source)
            : base(source)
        {
        }

        #region Свойства

        public override Type Type => typeof(ReferenceObject);

        /// <summary>
        /// Null is allowed here through the base default, so ReadXml appends one null entry when
        /// any stored key fails to resolve.
        /// </summary>
        public override bool IsArray => true;

        #endregion

        #region Реализации абстрактных методов

        protected override object GetObjectByKey(Guid variableKey)
        {
            // Null when no reference can be created, which ReadXml counts as an unresolved key.
            return GetReference()?.Find(variableKey);
        }

        protected override Guid GetObjectKey(object variableObject)
        {
            return variableObject is ReferenceObject referenceObject ? referenceObject.SystemFields.Guid : Guid.Empty;
        }

        protected override object ConvertValueOnSet(object value)
        {
            // Checked before the null test; a null value becomes an empty array, so SetValue
            // leaves the variable non-null.
            if (value is IEnumerable<ReferenceObject>)
                return value;
            if (value == null)
                return Array.Empty<ReferenceObject>();

            if (ReferenceGuid != Guid.Empty)
            {
                Reference reference = GetReference();

                if (reference != null)
                {
                    // Int and GUID collections go to the reference's bulk Find, while name
                    // collections are looked up one name at a time.
                    if (value is ICollection<int> ids)
                        return reference.Find(ids);
                    if (value is ICollection<Guid> guids)
                        return reference.Find(guids);
                    if (value is ICollection<string> names)
                        return names.Select(reference.Find).ToArray();
                    if (value is ICollection<object> items)
                        return items.Select(x => GetReferenceObject(reference, x)).ToArray();
                    // A string like "a,b,c" is split on commas into three untrimmed names, each
                    // looked up separately.
                    if (value is string list)
                    {
                        string[] names1 = list.Split(',');
                        ReferenceObject[] objects = new ReferenceObject[names1.Length];

                        for (int i = 0; i < names1.Length; i++)
                            objects[i] = reference.Find(names1[i]);

                        return objects;
                    }
                }
            }

            // Reached when ReferenceGuid is empty, no reference can be created, or the value has
            // an unsupported type.
            throw new InvalidOperationException();
        }

        private static ReferenceObject GetReferenceObject(Reference reference, object value)
        {
            // Null items stay null in the output array, whereas items of unsupported types throw.
            if (value == null)
                return null;
            if (value is ReferenceObject referenceObject)
                return referenceObject;
            if (value is int id)
                return reference.Find(id);
            if (value is Guid guid)
                return reference.Find(guid);
            if (value is string name)
                return reference.Find(name);

            throw new InvalidOperationException(value?.ToString());
        }

        public override Variable Clone()
        {
            return new ReferenceObjectArrayVariable(this);
        }

        #endregion

        /// <summary>
        /// Returns the cached reference or builds it from the catalog. A missing catalog entry is
        /// not cached, so the lookup repeats on the next call; once built, the reference is kept
        /// even if ReferenceGuid changes later.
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
