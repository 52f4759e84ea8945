/*
 * Holds an array of class objects of one reference as a configuration variable value, filling in
 * the hooks the base reference variable uses for assignment and XML storage. Assigned values
 * become ClassObject arrays by looking up ids, GUIDs or names in the class tree of the reference
 * given by ReferenceGuid. Stored GUID keys are turned back into objects through the static lookup
 * on ReferenceClassVariable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceClassArrayVariable : ReferenceVariable
    {
        public ReferenceClassArrayVariable()
        {
        }

        public ReferenceClassArrayVariable(ReferenceClassArrayVariable source)
            : base(source)
        {
        }

        #region Свойства

        public override Type Type => typeof(ClassObject);

        public override bool IsArray => true;

        /// <summary>
        /// Because this is false, ReadXml in the base class drops item keys that fail to resolve
        /// instead of appending a null entry to the array.
        /// </summary>
        public override bool AllowNullValue => false;

        #endregion

        #region Реализации абстрактных методов

        protected override object GetObjectByKey(Guid variableKey)
        {
            // Searches the reference's description and its nested one-to-many tables; returns null
            // when either GUID is empty or the reference is not in the catalog.
            return ReferenceClassVariable.FindClassObject(ReferenceGuid, variableKey, Variables.Connection);
        }

        protected override Guid GetObjectKey(object variableObject)
        {
            // Anything that is not a class object, including a null array entry, is written as the
            // empty GUID.
            return variableObject is ClassObject classObject ? classObject.Guid : Guid.Empty;
        }

        protected override object ConvertValueOnSet(object value)
        {
            // Null and ready-made class object sequences are stored as given, with no lookup.
            if (value == null || value is IEnumerable<ClassObject>)
                return value;

            if (ReferenceGuid != Guid.Empty)
            {
                ReferenceInfo referenceInfo = Connection.ReferenceCatalog.Find(ReferenceGuid);

                ClassTree classes = referenceInfo?.Classes;

                if (classes != null)
                {
                    // Results of Find are kept in input order without filtering, so the array is
                    // always as long as the input collection.
                    if (value is ICollection<int> ids)
                        return ids.Select(classes.Find).ToArray();
                    if (value is ICollection<Guid> guids)
                        return guids.Select(classes.Find).ToArray();
                    if (value is ICollection<string> names)
                        return names.Select(classes.Find).ToArray();
                    // Mixed collections are resolved item by item; an item of an unsupported type,
                    // null included, throws from GetClassObject.
                    if (value is ICollection<object> items)
                        return items.Select(x => GetClassObject(classes, x)).ToArray();
                    if (value is string list)
                    {
                        // A string such as "A,B" becomes two lookups, for "A" and "B"; the parts
                        // are not trimmed, so "A, B" looks up " B".
                        string[] names1 = list.Split(',');
                        ClassObject[] result = new ClassObject[names1.Length];

                        for (int i = 0; i < names1.Length; i++)
                            result[i] = classes.Find(names1[i]);

                        return result;
                    }
                }
            }

            // Reached when no reference GUID is set, the reference or its class tree cannot be
            // found, or the value has none of the supported types.
            throw new InvalidOperationException();
        }

        private static ClassObject GetClassObject(ClassTree classes, object value)
        {
            if (value is ClassObject classObject)
                return classObject;
            if (value is int id)
                return classes.Find(id);
            if (value is Guid guid)
                return classes.Find(guid);
            if (value is string name)
                return classes.Find(name);

            throw new InvalidOperationException(value?.ToString());
        }

        public override Variable Clone()
        {
            return new ReferenceClassArrayVariable(this);
        }

        #endregion
    }
}
