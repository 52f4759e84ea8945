/*
 * Identifies a user's mail watch by user id. Two keys are equal when both are MailWatchKey with
 * the same UserId; the hash is the id itself, and ToString prints it.
 */
using System;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Mail;

namespace SelroLia.DOCs.Server.Mail
{
    public class MailWatchKey : WatchKey
    {
        public MailWatchKey(int userId)
        {
            UserId = userId;
        }


        public int UserId { get; }


        public override int GetHashCode()
        {
            return UserId;
        }


        public override bool Equals(object obj)
        {
            // Against any other type, equality falls back to base.Equals.
            if (obj is MailWatchKey mailWatchKey)
                return mailWatchKey.UserId == this.UserId;
            else
                return base.Equals(obj);
        }


        public override string ToString()
        {
            return UserId.ToString();
        }


    }
}
