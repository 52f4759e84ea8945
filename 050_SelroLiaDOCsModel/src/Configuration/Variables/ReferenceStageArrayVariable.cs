/*
 * Holds an array of Stage references as a variable value. ConvertValueOnSet turns any accepted
 * input (a single Stage, ids, Guids, names, mixed items or a comma-separated string) into a Stage
 * array, resolving each entry with Stage.Find on the connection. GetObjectKey and GetObjectByKey
 * map each stage to and from its Guid key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceStageArrayVariable : ReferenceVariable
    {
        public ReferenceStageArrayVariable()
        {
        }

        public ReferenceStageArrayVariable(ReferenceStageArrayVariable source)
            : base(source)
        {
        }

        #region Свойства

        public override Type Type => typeof(Stage);

        public override bool IsArray => true;

        #endregion

        #region Реализации абстрактных методов

        protected override object GetObjectByKey(Guid variableKey)
        {
            return Stage.Find(Variables.Connection, variableKey);
        }

        protected override Guid GetObjectKey(object variableObject)
        {
            // Null or any non-Stage object maps to Guid.Empty.
            return variableObject is Stage stage ? stage.Guid : Guid.Empty;
        }

        /// <summary>
        /// A single Stage is wrapped in an array, so WriteXml, which only writes IEnumerable
        /// values, saves it as an item.
        /// </summary>
        protected override object ConvertValueOnSet(object value)
        {
            if (value == null)
                return value;
            if (value is Stage single)
                return new[] { single };
            // The int and Guid branches are needed because collections of value types are not
            // IEnumerable<object>, so the general branch below would miss them.
            if (value is ICollection<int> ids)
                return ids.Select(x => Stage.Find(Connection, x)).ToArray();
            if (value is ICollection<Guid> guids)
                return guids.Select(x => Stage.Find(Connection, x)).ToArray();
            if (value is ICollection<string> names)
                return names.Select(x => Stage.Find(Connection, x)).ToArray();
            if (value is IEnumerable<object> items)
                return items.Select(GetStage).ToArray();
            // A string is not IEnumerable<object>, so it gets here; "A,B" becomes two lookups, and
            // entries are not trimmed, so "A, B" looks up " B".
            if (value is string list)
            {
                string[] names1 = list.Split(',');
                Stage[] result = new Stage[names1.Length];

                for (int i = 0; i < names1.Length; i++)
                    result[i] = Stage.Find(Connection, names1[i]);

                return result;
            }

            // Other inputs, such as a single int or Guid, are rejected.
            throw new InvalidOperationException();
        }

        private Stage GetStage(object value)
        {
            if (value is Stage stage)
                return stage;
            if (value is int id)
                return Stage.Find(Connection, id);
            if (value is Guid guid)
                return Stage.Find(Connection, guid);
            if (value is string name)
                return Stage.Find(Connection, name);

            // The message is the value's text, or null when the item itself is null.
            throw new InvalidOperationException(value?.ToString());
        }

        public override Variable Clone()
        {
            return new ReferenceStageArrayVariable(this);
        }

        #endregion
    }
}
