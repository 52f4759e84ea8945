/*
 * Groups dialog usages by process object: each item is a DialogUsingCollection for one object
 * Guid, all sharing one DialogDataCollection. The group is read from and written to
 * DialogUsingCollection XML elements. Reading accepts two layouts, chosen by
 * DataAdapterXmlHelper.IsNewSchema: items either follow directly at the current position or sit
 * inside a wrapper element whose start tag is consumed first. Change tracking uses the same
 * one-way flag, IsDeserializing switch and SetChanged cascade as the item collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    public sealed class ObjectDialogUsingCollection : IList<DialogUsingCollection>, IXmlSerializable
    {
        private bool _isChanged;

        private const string _dialogUsingCollectionString = "DialogUsingCollection";
        private const string _guidString = "Guid";

        private readonly List<DialogUsingCollection> _dialogUsings = new List<DialogUsingCollection>();
        /// <summary>
        /// Passed to every DialogUsingCollection created while reading, so each can resolve
        /// non-system dialogs by Guid.
        /// </summary>
        private readonly DialogDataCollection _dialogs;

        internal ObjectDialogUsingCollection(DialogDataCollection dialogs)
        {
            _dialogs = dialogs;
        }

        /// <summary>
        /// Unlike the DialogUsingCollection copy constructor, this one shares the source's list
        /// instance: adding or removing through either object changes both, while each keeps its
        /// own change flag.
        /// </summary>
        internal ObjectDialogUsingCollection(ObjectDialogUsingCollection source)
        {
            _dialogs = source._dialogs;
            _dialogUsings = source._dialogUsings;
        }

        internal bool IsChanged
        {
            // True when the list changed or any object's usage collection reports a change.
            get => _isChanged || this.Any(o => o.IsChanged);

            private set
            {
                if (_isChanged)
                    return;

                _isChanged = value;
            }
        }

        public int Count => _dialogUsings.Count;

        internal bool IsDeserializing { get; set; }

        /// <summary>
        /// Returns the usage collection of the object with that Guid, or null when the object has
        /// none.
        /// </summary>
        public DialogUsingCollection this[Guid objectGuid] => _dialogUsings.FirstOrDefault(o => o.Guid == objectGuid);

        public DialogUsingCollection this[int index]
        {
            get => _dialogUsings[index];
            set
            {
                _dialogUsings[index] = value;

                if (!IsDeserializing)
                    IsChanged = true;
            }
        }

        /// <summary>
        /// True raises only this flag; false clears it and cascades SetChanged(false) into every
        /// object's collection and from there into each usage.
        /// </summary>
        internal void SetChanged(bool value)
        {
            if (value)
            {
                IsChanged = true;
                return;
            }

            _isChanged = false;
            foreach (var item in this)
                item.SetChanged(value);
        }

        public void Insert(int index, DialogUsingCollection item)
        {
            _dialogUsings.Insert(index, item);

            if (!IsDeserializing)
                IsChanged = true;
        }

        public void RemoveAt(int index)
        {
            _dialogUsings.RemoveAt(index);

            if (!IsDeserializing)
                IsChanged = true;
        }

        public void Add(DialogUsingCollection item)
        {
            _dialogUsings.Add(item);

            if (!IsDeserializing)
                IsChanged = true;
        }

        public void Clear()
        {
            _dialogUsings.Clear();

            if (!IsDeserializing)
                IsChanged = true;
        }

        public bool Remove(DialogUsingCollection item)
        {
            bool result = _dialogUsings.Remove(item);

            if (result && !IsDeserializing)
                IsChanged = true;

            return result;
        }


        #region IXmlSerializable
        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            IsDeserializing = true;
            try
            {
                // New schema: the reader is expected to sit on the first item already, and
                // anything else means there is nothing to read.
                if (DataAdapterXmlHelper.IsNewSchema(reader))
                {
                    if (reader.Name != _dialogUsingCollectionString)
                        return;
                }
                else if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    return;
                }
                else
                {
                    // Old schema: the wrapper's start tag is consumed so the loop starts on its
                    // first child; an empty wrapper was consumed above and ended the read.
                    reader.ReadStartElement();
                }

                while (reader.Name == _dialogUsingCollectionString)
                {
                    var guid = reader.GetGuidAttribute(_guidString);
                    // Items with Guid.Empty have only their start tag consumed.
                    if (guid != Guid.Empty)
                    {
                        // Each object's collection is built empty for that Guid, filled from the
                        // element's content and then added. Add does not mark a change because
                        // IsDeserializing is set.
                        var method = new DialogUsingCollection(guid, _dialogs);
                        DataAdapterXmlHelper.ReadSubtree(reader, method);
                        Add(method);

                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.ReadStartElement();
                    }
                }
            }
            finally
            {
                IsDeserializing = false;
            }
        }

        /// <summary>
        /// Objects whose usage collection is empty are not written, so after reading back, the Guid
        /// indexer returns null for them.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var item in this)
            {
                if (item.Count != 0)
                {
                    DataAdapterXmlHelper.Write(_dialogUsingCollectionString, writer, item, () => writer.WriteAttribute(_guidString, item.Guid));
                }
            }
        }
        #endregion
        #region IList<DialogUsingCollection>
        /// <summary>
        /// Explicit members forward to the public ones, so change tracking applies through IList
        /// and ICollection too.
        /// </summary>
        int IList<DialogUsingCollection>.IndexOf(DialogUsingCollection item) => _dialogUsings.IndexOf(item);

        void IList<DialogUsingCollection>.Insert(int index, DialogUsingCollection item) => Insert(index, item);

        void IList<DialogUsingCollection>.RemoveAt(int index) => RemoveAt(index);

        DialogUsingCollection IList<DialogUsingCollection>.this[int index]
        {
            get => this[index];
            set => this[index] = value;
        }
        #endregion

        #region ICollection<DialogUsingCollection>
        void ICollection<DialogUsingCollection>.Add(DialogUsingCollection item) => Add(item);

        void ICollection<DialogUsingCollection>.Clear() => Clear();

        bool ICollection<DialogUsingCollection>.Contains(DialogUsingCollection item) => _dialogUsings.Contains(item);

        void ICollection<DialogUsingCollection>.CopyTo(DialogUsingCollection[] array, int arrayIndex) => _dialogUsings.CopyTo(array, arrayIndex);

        bool ICollection<DialogUsingCollection>.IsReadOnly => ((ICollection<DialogUsingCollection>)_dialogUsings).IsReadOnly;

        bool ICollection<DialogUsingCollection>.Remove(DialogUsingCollection item) => Remove(item);
        #endregion

        #region IEnumerable<DialogUsingCollection>
        IEnumerator<DialogUsingCollection> IEnumerable<DialogUsingCollection>.GetEnumerator() => _dialogUsings.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _dialogUsings.GetEnumerator();

        #endregion
    }
}
