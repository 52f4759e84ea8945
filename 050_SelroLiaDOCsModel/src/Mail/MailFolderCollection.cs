/*
 * Holds mail folders for a server connection, built from a sequence or an integer-keyed
 * dictionary, and lets callers find a folder by its folder type.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Mail
{
    public class MailFolderCollection : GuidDomainObjectCollection<MailFolder>
    {
        public MailFolderCollection(ServerConnection connection, IEnumerable<MailFolder> collection) : base(connection, collection)
        {
        }

        public MailFolderCollection(ServerConnection connection, IDictionary<Int32, MailFolder> collection) : base(connection, collection)
        {
        }

        public MailFolder Find(MailFolderType type)
        {
            // Casts the folder type to its integer value and hands it to the Int32 Find overload.
            return Find((Int32) type);
        }
    }
}
