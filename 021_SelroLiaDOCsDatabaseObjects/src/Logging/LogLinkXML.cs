/*
 * Represents a link entry in an XML change log: a parameter value whose child entries are
 * serialized as a LinkedObjects array of LinkedObject elements. Constructors pass the table name,
 * name, id and guid to the base class and can also take a starting list. Equality, hashing and the
 * == and != operators all rest on Id, Name and TableName, and the linked objects play no part in
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [Serializable]
    [XmlRoot("Link")]
    [System.Diagnostics.DebuggerDisplay("Name={Name}; ID={Id}; TableName={TableName}; Linked objects count: {LinkedObjects.Count}")]
    public class LogLinkXML : LogParameterValueXML
    {
        public LogLinkXML()
        {
            Value = "LINK";
        }

        /// <summary>
        /// Copies only the table name, name, id and guid; the new link gets its own empty
        /// LinkedObjects list from the property initializer, not the source's entries.
        /// </summary>
        public LogLinkXML(LogLinkXML sourceLink) 
            : this(sourceLink.TableName, 
                   sourceLink.Name,
                   sourceLink.Id,
                    sourceLink.Guid) 
        {
        }

        public LogLinkXML(String tableName, String linkParameterName,
                          Int32 linkTableId, Guid linkTableGuid)
            : base(tableName, null, linkTableId, linkTableGuid,
                   linkParameterName, null)
        {
        }

        public LogLinkXML(String tableName, String linkParameterName,
                          Int32 id, Guid guid, List<LogLinkedObjectXML> linkedObjects)
            : this(tableName, linkParameterName, id, guid)
        {
            LinkedObjects = linkedObjects;
        }

        [XmlArray("LinkedObjects")]
        [XmlArrayItem("LinkedObject", typeof(LogLinkedObjectXML))]
        public List<LogLinkedObjectXML> LinkedObjects { get; set; } = new List<LogLinkedObjectXML>();

        /// <summary>
        /// Not written to XML; true when the list holds no entries.
        /// </summary>
        [XmlIgnore]
        public Boolean EmptyLink => LinkedObjects.Count == 0;


        public override String GetDump()
        {
            var parentDump = base.GetDump();
            var linkedObjectsDump = string.Join(Environment.NewLine, LinkedObjects.Select(p => p.GetDump()));
            return $"Type: {GetType().Name};" +
                      $"linked Objects: {linkedObjectsDump}" +
                      $"{Environment.NewLine}Base dump: {parentDump}";
        }

        /// <summary>
        /// Equal links always share Id, so returning Id keeps hashing consistent with Equals; links
        /// that differ only in name or table get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }

        /// <summary>
        /// Name and TableName compare case-insensitively, so "Doc" and "DOC" match; LinkedObjects
        /// is not compared.
        /// </summary>
        public bool Equals(LogLinkXML other)
        {
            if (other is null)
            {
                return false;
            }

            if (Id != other.Id)
            {
                return false;
            }

            if (!String.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!String.Equals(TableName, other.TableName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            var link = obj as LogLinkXML;

            return link is null ? false : Equals(link);
        }

        /// <summary>
        /// Two null references are equal; a null left side against a non-null right side is not.
        /// </summary>
        public static bool operator ==(LogLinkXML link1, LogLinkXML link2)
        {
            if (link1 is null)
            {
                return link2 is null;
            }

            return link1.Equals(link2);
        }

        public static bool operator !=(LogLinkXML link1, LogLinkXML link2)
        {
            return !(link1 == link2);
        }
    }
}
