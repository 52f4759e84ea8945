/*
 * Named catalog holding folders and user Guids, each in a private list exposed as a read-only
 * view, with UsersUseType stored beside the user list. The assembly fills both lists through
 * GetFolders and GetUsers, which return the backing lists. Folders and Users therefore show the
 * changes immediately.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeCatalog : DataExchangeNameObject
    {
        private readonly List<DataExchangeCatalogFolder> _folders = new List<DataExchangeCatalogFolder>();
        private readonly List<Guid> _users = new List<Guid>();

        internal DataExchangeCatalog()
        {
            Folders = _folders.AsReadOnly();
            Users = _users.AsReadOnly();
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeCatalogFolder> Folders { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> Users { get; }

        public ItemListUseType UsersUseType { get; internal set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeCatalogFolder> GetFolders() => _folders;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetUsers() => _users;
    }
}
