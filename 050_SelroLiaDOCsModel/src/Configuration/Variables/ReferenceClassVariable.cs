/*
 * Holds a single class object of a reference as a configuration variable value, and supplies the
 * static lookup that both the single and the array class variables use to turn a stored GUID back
 * into a class object. Assignment accepts a class object directly, or an int id, GUID or name
 * resolved against the class tree of the reference given by ReferenceGuid; serialization stores
 * the object's GUID.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceClassVariable : ReferenceVariable
    {
        public ReferenceClassVariable()
        {
        }

        public ReferenceClassVariable(ReferenceClassVariable source)
            : base(source)
        {
        }

        #region Свойства

        public override Type Type => typeof(ClassObject);

        public override bool AllowNullValue => false;

        #endregion

        #region Реализации абстрактных методов

        protected override object GetObjectByKey(Guid variableKey)
        {
            return FindClassObject(ReferenceGuid, variableKey, Variables.Connection);
        }

        protected override Guid GetObjectKey(object variableObject)
        {
            return variableObject is ClassObject classObject ? classObject.Guid : Guid.Empty;
        }

        protected override object ConvertValueOnSet(object value)
        {
            // Null passes through, so SetValue in the base class marks the variable as null.
            if (value == null || value is ClassObject)
                return value;

            if (ReferenceGuid != Guid.Empty)
            {
                ReferenceInfo referenceInfo = Connection.ReferenceCatalog.Find(ReferenceGuid);

                ClassTree classes = referenceInfo?.Classes;

                if (classes != null)
                {
                    if (value is int id)
                        return classes.Find(id);
                    if (value is Guid guid)
                        return classes.Find(guid);
                    if (value is string name)
                        return classes.Find(name);
                }
            }

            // Thrown when no reference GUID is set, the reference or its class tree is missing, or
            // the value is of another type.
            throw new InvalidOperationException();
        }

        public override Variable Clone()
        {
            return new ReferenceClassVariable(this);
        }

        #endregion

        /// <summary>
        /// Returns null rather than throwing when either GUID is empty or the catalog has no such
        /// reference; ReadXml treats that null as an unresolved key.
        /// </summary>
        public static ClassObject FindClassObject(Guid referenceGuid, Guid classGuid, ServerConnection connection)
        {
            if (referenceGuid == Guid.Empty || classGuid == Guid.Empty)
                return null;

            ReferenceInfo referenceInfo = connection.ReferenceCatalog.Find(referenceGuid);
            if (referenceInfo == null)
                return null;

            // The boolean result is ignored; only the out value is returned.
            FindClassObject(referenceInfo.Description, classGuid, out ClassObject classObject);
            return classObject;
        }

        /// <summary>
        /// Searches depth first: the group's own classes, then each one-to-many table in order,
        /// recursing into nested tables, and stops at the first match.
        /// </summary>
        private static bool FindClassObject(ParameterGroup parameterGroup, Guid classGuid, out ClassObject classObject)
        {
            // Assigned before any return, so the out parameter is set on every path, including a
            // group with no tables.
            classObject = parameterGroup.Classes.Find(classGuid);
            if (classObject != null)
                return true;

            foreach (ParameterGroup group in parameterGroup.OneToManyTables)
            {
                if (FindClassObject(group, classGuid, out classObject))
                    return true;
            }

            return false;
        }
    }
}
