/*
 * Holds a single stage as a configuration variable value, resolving ints, GUIDs and names with
 * Stage.Find on the variable's connection and storing the stage GUID in XML.
 */
using System;

using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceStageVariable : ReferenceVariable
    {
        public ReferenceStageVariable()
        {
        }

        public ReferenceStageVariable(ReferenceStageVariable source)
            : base(source)
        {
        }

        #region Реализации абстрактных методов

        /// <summary>
        /// ReferenceGuid plays no part in this variable's lookups; only the connection is used.
        /// </summary>
        public override Type Type => typeof(Stage);

        protected override object GetObjectByKey(Guid variableKey)
        {
            return Stage.Find(Variables.Connection, variableKey);
        }

        protected override Guid GetObjectKey(object variableObject)
        {
            return variableObject is Stage stage ? stage.Guid : Guid.Empty;
        }

        protected override object ConvertValueOnSet(object value)
        {
            // Null passes through, so the base class marks the variable null.
            if (value == null || value is Stage)
                return value;
            if (value is int id)
                return Stage.Find(Connection, id);
            if (value is Guid guid)
                return Stage.Find(Connection, guid);
            if (value is string name)
                return Stage.Find(Connection, name);
            
            // Reached for any value that is not null, a Stage, an int, a Guid or a string.
            throw new InvalidOperationException();
        }

        public override Variable Clone()
        {
            return new ReferenceStageVariable(this);
        }

        #endregion
    }
}
