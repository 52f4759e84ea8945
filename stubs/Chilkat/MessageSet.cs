// Stand-in for Chilkat .NET (Chilkat.MessageSet, Chilkat.Mailboxes, Chilkat.EmailBundle,
// Chilkat.AbortCheckEventArgs): the members EmailExchange calls.
using System;
using System.Collections.Generic;
using MailKit;

namespace Chilkat
{
    /// <summary>A set of message UIDs (or sequence numbers when HasUids is false).</summary>
    public class MessageSet
    {
        internal readonly List<int> Ids = new List<int>();

        public bool HasUids { get; set; } = true;

        public int Count => Ids.Count;

        public int GetId(int index) => Ids[index];

        public void InsertId(int id)
        {
            if (!Ids.Contains(id))
            {
                Ids.Add(id);
            }
        }

        internal IList<UniqueId> ToUniqueIds()
        {
            var result = new List<UniqueId>(Ids.Count);
            foreach (int id in Ids)
            {
                result.Add(new UniqueId((uint)id));
            }
            return result;
        }
    }

    /// <summary>The mailbox names a LIST command returned.</summary>
    public class Mailboxes
    {
        internal readonly List<string> Names = new List<string>();

        public int Count => Names.Count;

        public string GetName(int index) => Names[index];
    }

    /// <summary>Emails fetched together.</summary>
    public class EmailBundle
    {
        internal readonly List<Email> Emails = new List<Email>();

        public int MessageCount => Emails.Count;

        public Email GetEmail(int index) => Emails[index];
    }

    /// <summary>Raised every HeartbeatMs during a long operation; setting Abort cancels it.</summary>
    public class AbortCheckEventArgs : EventArgs
    {
        public bool Abort { get; set; }
    }
}
