/*
 * Named dialog with a comment, group and class ids, and docking, property-panel editing and web
 * flags. Its groups (DataExchangeDialogGroup objects) and its linked dialog Guids are each kept in
 * a private list. Each list is published as a read-only view that follows what GetGroups and
 * GetLinkDialogs add.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeDialog : DataExchangeNameObject
    {
        private readonly List<DataExchangeDialogGroup> _groups = new List<DataExchangeDialogGroup>();
        private readonly List<Guid> _linkDialogs = new List<Guid>();

        internal DataExchangeDialog()
        {
            Groups = _groups.AsReadOnly();
            LinkDialogs = _linkDialogs.AsReadOnly();
        }

		public string Comment { get; internal set; }

		public int GroupId { get; internal set; }

		public int ClassId { get; internal set; }

		public bool Dockable { get; internal set; }

		public bool EditObjectListInPropertyPanel { get; internal set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeDialogGroup> Groups { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> LinkDialogs { get; }

        public bool IsWeb { get; internal set; }

        /// <summary>
        /// Returns the backing list, so adding to it changes Groups, which wraps this same list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeDialogGroup> GetGroups() => _groups;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetLinkDialogs() => _linkDialogs;
    }
}
