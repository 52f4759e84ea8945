/*
 * Holds an ordered list of ReferencePath items bound to one main ReferenceInfo and keeps them
 * consistent with it. Every insert or replace checks that the path's MasterGroup equals the main
 * reference's Description. Changing the main reference drops paths that no longer fit. For XML,
 * the collection writes a Reference attribute with the reference Guid and a Parameters element
 * holding one Path element per name-serialized path. Reading resolves that Guid through the
 * reader's connection catalog and re-parses each path against the resolved reference, dropping any
 * that fail to parse, and Clone copies each path so the copy's items can change on their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class ReferencePathCollection : IXmlSerializable, IList<ReferencePath>, ICloneable
    {
        /// <summary>
        /// Main reference that every held path must belong to; the parameterless constructor leaves
        /// it null until MainReference is set or XML supplies one.
        /// </summary>
        private ReferenceInfo _reference;
        private List<ReferencePath> _parameters = new List<ReferencePath>();

        public ReferencePathCollection()
        {
        }

        public ReferencePathCollection(ReferenceInfo mainReference)
        {
            this._reference = mainReference != null ? mainReference : throw new ArgumentNullException(nameof(mainReference));
        }

        public ReferencePathCollection(ReferenceInfo mainReference, IEnumerable<ReferencePath> parameters)
          : this(mainReference)
        {
            this.AddRange(parameters);
        }

        public ReferenceInfo MainReference
        {
            get
            {
                return this._reference;
            }
            set
            {
                // Paths are kept only when the new reference is non-null and every held path's
                // MasterGroup equals its Description; otherwise the whole list is cleared, e.g.
                // switching to a reference with another Description empties a two-path list rather
                // than keeping either path.
                if (value == null || this._parameters.FirstOrDefault<ReferencePath>((Func<ReferencePath, bool>)(p => p.MasterGroup != value.Description)) != null)
                    this._parameters.Clear();
                this._reference = value;
            }
        }

        /// <summary>
        /// Guard shared by Add, Insert, AddRange and the indexer setter; removals skip it because
        /// dropping an item cannot break the group rule.
        /// </summary>
        private void ValidatePath(ReferencePath item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (item.MasterGroup != this.MainReference.Description)
                throw new InvalidOperationException("Item's reference must by same with collection MainReference");
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return (XmlSchema)null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Reading replaces the content, so earlier paths are discarded even when no Reference
            // attribute is present, in which case the previous main reference is kept.
            this._parameters.Clear();
            ServerConnection connection = reader.GetConnection();
            string attribute = reader.GetAttribute("Reference");
            if (attribute != null)
            {
                // A malformed Guid or a failing catalog lookup leaves the collection without a
                // main reference instead of throwing.
                try
                {
                    if (connection != null)
                        this._reference = connection.ReferenceCatalog.Find(new Guid(attribute));
                }
                catch
                {
                    this._reference = (ReferenceInfo)null;
                }
            }
            // With no catalog the paths cannot be parsed against a group, so the element body is
            // skipped unread.
            if (reader.IsEmptyElement || this._reference == null)
            {
                reader.Skip();
                return;
            }
            reader.ReadStartElement();
            if (reader.Name == "Parameters")
            {
                reader.ReadStartElement();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    ReferencePath result;
                    // ReadElementContentAsString moves past the Path element whether or not
                    // parsing succeeds, so an unparsable path is dropped and the loop still
                    // advances.
                    if (ReferencePath.TryParse(reader.ReadElementContentAsString(), this.MainReference.Description, out result))
                        this.Add(result);
                }
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (this.MainReference != null)
                writer.WriteAttributeString("Reference", this.MainReference.Guid.ToString());
            // With no paths only the attribute is written and the Parameters element is omitted;
            // ReadXml checks for Parameters before reading it.
            if (this._parameters.Count == 0)
                return;
            writer.WriteStartElement("Parameters");
            foreach (ReferencePath parameter in this._parameters)
            {
                writer.WriteStartElement("Path");
                writer.WriteValue(parameter.Serialize(ObjectSerializationMode.Name, false));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void AddRange(IEnumerable<ReferencePath> items)
        {
            // Every item is validated before any is added, so one mismatched path rejects the
            // whole batch and leaves the list unchanged.
            foreach (ReferencePath referencePath in items)
                this.ValidatePath(referencePath);
            this._parameters.AddRange(items);
        }

        public int IndexOf(ReferencePath item)
        {
            return this._parameters.IndexOf(item);
        }

        public void Insert(int index, ReferencePath item)
        {
            this.ValidatePath(item);
            this._parameters.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this._parameters.RemoveAt(index);
        }

        public ReferencePath this[int index]
        {
            get
            {
                return this._parameters[index];
            }
            set
            {
                this.ValidatePath(value);
                this._parameters[index] = value;
            }
        }

        public void Add(ReferencePath item)
        {
            this.ValidatePath(item);
            this._parameters.Add(item);
        }

        public void Clear()
        {
            this._parameters.Clear();
        }

        public bool Contains(ReferencePath item) => this._parameters.Contains(item);

        public void CopyTo(ReferencePath[] array, int arrayIndex)
        {
            this._parameters.CopyTo(array, arrayIndex);
        }

        public int Count => this._parameters.Count;

        public bool IsReadOnly => false;

        public bool Remove(ReferencePath item) => this._parameters.Remove(item);

        public IEnumerator<ReferencePath> GetEnumerator()
        {
            return (IEnumerator<ReferencePath>)this._parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        object ICloneable.Clone()
        {
            return (object)this.Clone();
        }

        public ReferencePathCollection Clone()
        {
            // The main reference is shared, not copied, while each path is cloned.
            return new ReferencePathCollection()
            {
                _reference = this._reference,
                _parameters = this._parameters.Select<ReferencePath, ReferencePath>((Func<ReferencePath, ReferencePath>)(p => p.Clone())).ToList<ReferencePath>()
            };
        }
    }
}
