/*
 * Holds the dialog usages attached to one process object, identified by that object's Guid, and
 * reads and writes them as DialogUsing XML elements. Usages of the two built-in system dialogs are
 * rebuilt through DialogsHelper; all others are matched by Guid against the shared
 * DialogDataCollection passed in. Change tracking follows the DialogDataCollection pattern:
 * mutators raise a one-way flag unless IsDeserializing is set, and SetChanged(false) clears it
 * down through the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    public sealed class DialogUsingCollection : IList<BaseDialogUsing>, IXmlSerializable
    {
        private bool _isChanged;

        private const string _dialogUsingString = "DialogUsing";
        private const string _guidString = "Guid";

        internal Guid Guid { get; }

        private readonly List<BaseDialogUsing> _dialogUsings = new List<BaseDialogUsing>();
        /// <summary>
        /// Shared with every copy made by the copy constructor. ReadXml resolves non-system usages
        /// against it, so it must already hold those dialogs before reading.
        /// </summary>
        private readonly DialogDataCollection _dialogs;

        public DialogUsingCollection(ReferenceObject ro, DialogDataCollection dialogs)
        {
            if (ro == null)
                throw new ArgumentNullException(nameof(ro));

            Guid = ro.Guid;
            _dialogs = dialogs;
        }

        /// <summary>
        /// Each usage is cloned rather than shared, and SetChanged(false) is then pushed to this
        /// collection and to every clone.
        /// </summary>
        internal DialogUsingCollection(DialogUsingCollection source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Guid = source.Guid;
            _dialogs = source._dialogs;
            foreach (var dialogUsing in source)
                Add(dialogUsing.Clone());

            SetChanged(false);
        }

        internal DialogUsingCollection(Guid guid, DialogDataCollection dialogs)
        {
            Guid = guid;
            _dialogs = dialogs;
        }

        internal bool IsChanged
        {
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

        public BaseDialogUsing this[Guid dialogGuid] => _dialogUsings.FirstOrDefault(o => o.Guid == dialogGuid);

        public BaseDialogUsing this[int index]
        {
            get => _dialogUsings[index];
            set
            {
                _dialogUsings[index] = value;

                if (!IsDeserializing)
                    IsChanged = true;
            }
        }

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

        public void Insert(int index, BaseDialogUsing item)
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

        /// <summary>
        /// Unlike DialogDataCollection.Add, there is no duplicate check here: the same dialog Guid
        /// can be added twice, and the Guid indexer then returns the first.
        /// </summary>
        public void Add(BaseDialogUsing item)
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

        public bool Remove(BaseDialogUsing item)
        {
            bool result = _dialogUsings.Remove(item);

            if (result && !IsDeserializing)
                IsChanged = true;

            return result;
        }


        #region IXmlSerializable
        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() => null;

        /// <summary>
        /// Each DialogUsing element carries the Guid of a dialog. The dialog is resolved, wrapped
        /// in a usage, and the element's content is read into that usage.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            IsDeserializing = true;
            try
            {
                // ReadXml never clears the list, so usages it reads are appended to any already
                // present.
                if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    return;
                }

                reader.ReadStartElement();

                while (reader.Name == _dialogUsingString)
                {
                    var guid = reader.GetGuidAttribute(_guidString);
                    // With Guid.Empty, only the start tag is consumed and the loop moves on.
                    if (guid != Guid.Empty)
                    {
                        try
                        {
                            // System dialogs come first, as fresh clones from DialogsHelper. Any
                            // other Guid is looked up in the shared dialog collection, and an
                            // unknown one skips the whole element.
                            var dialog = DialogsHelper.GenerateDialogData(guid) ??
                                         _dialogs.FirstOrDefault(d => d.Guid == guid);
                            if (dialog == null)
                            {
                                reader.ReadToNextSibling(_dialogUsingString);
                                continue;
                            }

                            // Only the two known system dialogs get a specific usage type; every
                            // other dialog is wrapped in a plain DialogUsing, which casts it to
                            // DialogData.
                            var dialogUsing = DialogsHelper.GenerateDialogUsing(dialog) ?? new DialogUsing((DialogData) dialog);
                            // The usage is added before its content is read, so it stays in the
                            // list even when ReadSubtree returns false or throws.
                            Add(dialogUsing);

                            if (!DataAdapterXmlHelper.ReadSubtree(reader, dialogUsing))
                            {
                                reader.ReadToNextSibling(_dialogUsingString);
                                continue;
                            }
                        }
                        catch
                        {
                            // Any exception in one entry skips to the next DialogUsing sibling
                            // instead of aborting the read. Without a sibling, the reader stops on
                            // the parent's end tag, which the final ReadEndElement consumes.
                            reader.ReadToNextSibling(_dialogUsingString);
                            continue;
                        }

                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.ReadStartElement();
                    }
                }

                reader.ReadEndElement();
            }
            finally
            {
                IsDeserializing = false;
            }
        }

        /// <summary>
        /// Writes one DialogUsing element per usage, with the usage's Guid as the attribute ReadXml
        /// resolves, and no wrapper element of its own.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var dialogUsing in this)
            {
                DataAdapterXmlHelper.Write(_dialogUsingString, writer, dialogUsing, () => writer.WriteAttribute(_guidString, dialogUsing.Guid));
            }
        }
        #endregion

        #region IList<BaseDialogUsing>
        /// <summary>
        /// Explicit members forward to the public ones, so change tracking also runs through IList
        /// and ICollection.
        /// </summary>
        int IList<BaseDialogUsing>.IndexOf(BaseDialogUsing item) => _dialogUsings.IndexOf(item);

        void IList<BaseDialogUsing>.Insert(int index, BaseDialogUsing item) => Insert(index, item);

        void IList<BaseDialogUsing>.RemoveAt(int index) => RemoveAt(index);

        BaseDialogUsing IList<BaseDialogUsing>.this[int index]
        {
            get => this[index];
            set => this[index] = value;
        }
        #endregion

        #region ICollection<BaseDialogUsing>
        void ICollection<BaseDialogUsing>.Add(BaseDialogUsing item) => Add(item);
        
        void ICollection<BaseDialogUsing>.Clear() => Clear();

        bool ICollection<BaseDialogUsing>.Contains(BaseDialogUsing item) => _dialogUsings.Contains(item);

        void ICollection<BaseDialogUsing>.CopyTo(BaseDialogUsing[] array, int arrayIndex) => _dialogUsings.CopyTo(array, arrayIndex);

        bool ICollection<BaseDialogUsing>.IsReadOnly => ((ICollection<BaseDialogUsing>)_dialogUsings).IsReadOnly;

        bool ICollection<BaseDialogUsing>.Remove(BaseDialogUsing item) => Remove(item);
        #endregion

        #region IEnumerable<BaseDialogUsing>
        IEnumerator<BaseDialogUsing> IEnumerable<BaseDialogUsing>.GetEnumerator() => _dialogUsings.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _dialogUsings.GetEnumerator();

        #endregion
    }
}
