/*
 * Holds a name and a Guid for use in log descriptions; both stay settable after construction, and
 * ToString prints them as Name: '...'; Guid: ....
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Описание GUIDа и имени
    /// </summary>
    [DebuggerDisplay("BaseGuidNameDescription: Name={Name}; Guid={Guid}")]
    public abstract class BaseGuidNameDescription
    {
        protected BaseGuidNameDescription(string name, Guid guid)
        {
            Name = name;
            Guid = guid;
        }

        /// <summary>
        /// Only the Guid decides emptiness: Guid.Empty counts as empty even when Name is set.
        /// </summary>
        public bool IsEmpty => Guid == Guid.Empty;

        public string Name { get; set; }

        public Guid Guid { get; set; }

        public override string ToString()
        {
            return $"Name: '{Name}'; Guid: {Guid}";
        }
    }
}
