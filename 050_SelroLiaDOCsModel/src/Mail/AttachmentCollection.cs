/*
 * Keeps the attachment list of one mail item and exposes it as an IList, routing changes through
 * the owning item. Each mutating member first calls Owner.ValidateDeleted(true), then changes the
 * list, refreshes the visible count and finally marks the owner modified with SetModified(true).
 * Reads go straight to the inner List.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
    public class AttachmentCollection : IList<Attachment>
    {
        private MailItem _owner;
        private List<Attachment> _attachments;
        /// <summary>
        /// Number of attachments that are not inline HTML images; brought up to date after each
        /// change to _attachments.
        /// </summary>
        private int _visibleCount;

        /// <summary>
        /// Records for which Attachment.Create returns null are dropped, so Count can be smaller
        /// than attachmentsData.Count; a null list gives an empty collection. Loading does not mark
        /// the owner modified.
        /// </summary>
        internal AttachmentCollection(MailItem owner, ServerConnection connection, List<SelroLia.DOCs.Data.Mail.Attachment> attachmentsData = null)
        {
            _owner = owner;
            if (attachmentsData == null)
            {
                _attachments = new List<Attachment>();
            }
            else
            {
                _attachments = new List<Attachment>(attachmentsData.Count);
                foreach (var attachmentData in attachmentsData)
                {
                    var attachment = Attachment.Create(connection, attachmentData);
                    if (attachment != null)
                    {
                        _attachments.Add(attachment);
                        attachment.Owner = Owner;
                    }
                }
            }

            CalcVisibleCount();
        }

        public int VisibleCount
        {
            get { return _visibleCount; }
        }

        public MailItem Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Example: a file, an object and one HtmlImageAttachment give Count 3 and VisibleCount 2.
        /// </summary>
        private void CalcVisibleCount()
		{
            _visibleCount = _attachments.Where(a => !(a is HtmlImageAttachment)).Count();
        }

        public int IndexOf(Attachment item)
        {
            return _attachments.IndexOf(item);
        }

        public void Insert(int index, Attachment item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // If this throws, the list is left as it was.
            Owner.ValidateDeleted(true);

            _attachments.Insert(index, item);
            CalcVisibleCount();

            Owner.SetModified(true);
        }

        public void RemoveAt(int index)
        {
            Owner.ValidateDeleted(true);

            // An out-of-range index throws from List after the deleted check and before anything
            // is marked modified.
            _attachments.RemoveAt(index);
            CalcVisibleCount();

            Owner.SetModified(true);
        }

        public Attachment this[int index]
        {
            get
            {
                return _attachments[index];
            }

            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                Owner.ValidateDeleted(true);

                _attachments[index] = value;
                CalcVisibleCount();

                Owner.SetModified(true);
            }
        }

        public override string ToString()
        {
            return String.Join(", ", _attachments.Select(a => a.ToString()));
        }

        #region ICollection

		public void Add(Attachment item)
		{
            if (item == null) throw new ArgumentNullException(nameof(item));
            Owner.ValidateDeleted(true);

            _attachments.Add(item);
            // Unlike Insert and the indexer setter, Add also sets the attachment's Owner.
            item.Owner = Owner;
            CalcVisibleCount();

            Owner.SetModified(true);
        }

        public void Clear()
		{
            Owner.ValidateDeleted(true);

            _attachments.Clear();

            // No recount is needed after Clear: an empty list has no visible attachments.
            _visibleCount = 0;

            Owner.SetModified(true);
        }

        public bool Contains(Attachment item)
        {
            return _attachments.Contains(item);
        }

        public void CopyTo(Attachment[] array, int arrayIndex)
        {
            _attachments.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _attachments.Count; }
        }

        public bool IsReadOnly
        {
            // Read-only exactly when the owner is deleted, matching the check each mutator makes.
            get { return Owner.IsDeleted; }
        }

        public bool Remove(Attachment item)
        {
            Owner.ValidateDeleted(true);

            // The owner is marked modified only when an item was actually found and removed.
            if (_attachments.Remove(item))
            {
                CalcVisibleCount();

                Owner.SetModified(true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the inner List enumerator, so changing the collection while enumerating it
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerator<Attachment> GetEnumerator()
        {
            return _attachments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
