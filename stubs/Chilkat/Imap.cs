// Stand-in for Chilkat .NET (Chilkat.Imap): the members EmailExchange calls, done by MailKit's
// ImapClient. As in Chilkat, methods return false or null on failure and set LastErrorText; the
// UIDs are those of the selected mailbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;

namespace Chilkat
{
    public class Imap : IDisposable
    {
        private ImapClient _client;
        private IMailFolder _selected;
        private bool _unlocked;

        public event EventHandler<AbortCheckEventArgs> OnAbortCheck;

        #region Settings

        public bool Ssl { get; set; }
        public bool StartTls { get; set; }
        /// <summary>
        /// Chilkat's AutoFix adjusts Ssl and StartTls to the port, for example SSL on 993, but this
        /// stub never reads it; PeekMode, SearchCharset and AutoDownloadAttachments are also kept
        /// here but never read.
        /// </summary>
        public bool AutoFix { get; set; } = true;
        public int Port { get; set; } = 143;
        public bool EnableEvents { get; set; }
        public int HeartbeatMs { get; set; }
        public bool AppendSeen { get; set; } = true;
        public string SearchCharset { get; set; } = "UTF-8";
        public bool PeekMode { get; set; }
        public bool AutoDownloadAttachments { get; set; } = true;

        public string LastErrorText { get; private set; } = string.Empty;

        /// <summary>UID of the message the last AppendMail stored (0 when the server did not say).</summary>
        public int AppendUid { get; private set; }

        /// <summary>The hierarchy separator of the server's personal namespace.</summary>
        public string SeparatorChar
        {
            get
            {
                try
                {
                    if (_client != null && _client.PersonalNamespaces.Count > 0)
                    {
                        return _client.PersonalNamespaces[0].DirectorySeparator.ToString();
                    }
                }
                catch (Exception)
                {
                }
                return "/";
            }
        }

        #endregion

        #region Unlock and connection

        /// <summary>
        /// Chilkat starts its own evaluation with any unlock code; the stand-in has no licence of its own.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            _unlocked = true;
            return true;
        }

        public bool IsUnlocked() => _unlocked;

        public bool Connect(string hostname)
        {
            return Run(token =>
            {
                Disconnect();
                _client = new ImapClient
                {
                    // Chilkat does not verify the server's certificate unless asked to.
                    ServerCertificateValidationCallback = (s, c, h, e) => true
                };
                SecureSocketOptions options = Ssl ? SecureSocketOptions.SslOnConnect
                    : StartTls ? SecureSocketOptions.StartTls
                    : SecureSocketOptions.None;
                _client.Connect(hostname, Port, options, token);
                return true;
            });
        }

        public bool Login(string login, string password)
        {
            return Run(token =>
            {
                Client.Authenticate(login, password, token);
                return true;
            });
        }

        public bool IsConnected() => _client != null && _client.IsConnected;

        public bool IsLoggedIn() => _client != null && _client.IsConnected && _client.IsAuthenticated;

        public bool Logout()
        {
            if (!IsConnected())
            {
                return false;
            }
            return Run(token =>
            {
                _selected = null;
                _client.Disconnect(true, token);
                return true;
            });
        }

        public bool Disconnect()
        {
            _selected = null;
            if (_client == null)
            {
                return true;
            }

            try
            {
                if (_client.IsConnected)
                {
                    _client.Disconnect(false);
                }
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
            }
            _client.Dispose();
            _client = null;
            return true;
        }

        public void Dispose()
        {
            Disconnect();
        }

        #endregion

        #region Mailboxes

        /// <summary>
        /// Chilkat passes reference and wildcardedMailbox to the server's LIST, but this stub
        /// ignores both and returns every folder of the personal namespaces, with the inbox first.
        /// </summary>
        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            return Run(token =>
            {
                var result = new Mailboxes();
                foreach (FolderNamespace ns in Client.PersonalNamespaces)
                {
                    foreach (IMailFolder folder in Client.GetFolders(ns, false, token))
                    {
                        if (!folder.IsNamespace && !result.Names.Contains(folder.FullName))
                        {
                            result.Names.Add(folder.FullName);
                        }
                    }
                }
                if (!result.Names.Contains(Client.Inbox.FullName))
                {
                    result.Names.Insert(0, Client.Inbox.FullName);
                }
                return result;
            });
        }

        public bool SelectMailbox(string mailbox)
        {
            return Run(token =>
            {
                IMailFolder folder = Client.GetFolder(mailbox, token);
                folder.Open(FolderAccess.ReadWrite, token);
                _selected = folder;
                return true;
            });
        }

        public bool CreateMailbox(string mailbox)
        {
            return Run(token =>
            {
                // As IMAP CREATE does, missing folders above the new one are created too.
                FolderNamespace ns = Client.PersonalNamespaces[0];
                string[] names = mailbox.Split(ns.DirectorySeparator);
                IMailFolder parent = Client.GetFolder(ns);
                for (int i = 0; i < names.Length - 1; i++)
                {
                    try
                    {
                        parent = parent.GetSubfolder(names[i], token);
                    }
                    catch (FolderNotFoundException)
                    {
                        parent = parent.Create(names[i], false, token);
                    }
                }
                parent.Create(names[names.Length - 1], true, token);
                return true;
            });
        }

        public bool RenameMailbox(string fromMailbox, string toMailbox)
        {
            return Run(token =>
            {
                IMailFolder folder = Client.GetFolder(fromMailbox, token);
                IMailFolder parent = GetParent(toMailbox, out string name, token);
                folder.Rename(parent, name, token);
                return true;
            });
        }

        public bool DeleteMailbox(string mailbox)
        {
            return Run(token =>
            {
                Client.GetFolder(mailbox, token).Delete(token);
                return true;
            });
        }

        private IMailFolder GetParent(string path, out string name, CancellationToken token)
        {
            FolderNamespace ns = Client.PersonalNamespaces[0];
            int index = path.LastIndexOf(ns.DirectorySeparator);
            if (index < 0)
            {
                name = path;
                return Client.GetFolder(ns);
            }

            name = path.Substring(index + 1);
            return Client.GetFolder(path.Substring(0, index), token);
        }

        #endregion

        #region Messages of the selected mailbox

        public MessageSet Search(string criteria, bool bUid)
        {
            return Run(token =>
            {
                SearchQuery query = ParseCriteria(criteria);
                var result = new MessageSet { HasUids = bUid };
                if (bUid)
                {
                    foreach (UniqueId uid in Selected.Search(query, token))
                    {
                        result.InsertId((int)uid.Id);
                    }
                }
                else
                {
                    IList<UniqueId> uids = Selected.Search(query, token);
                    foreach (IMessageSummary summary in Selected.Fetch(uids, MessageSummaryItems.UniqueId, token))
                    {
                        result.InsertId(summary.Index + 1);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Chilkat sends any criteria string to the server, but this stub knows only ALL, UNSEEN,
        /// SEEN, DELETED and UNDELETED (and empty as ALL); anything else throws, so Search returns
        /// null with the error in LastErrorText.
        /// </summary>
        private static SearchQuery ParseCriteria(string criteria)
        {
            switch ((criteria ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "":
                case "ALL":
                    return SearchQuery.All;
                case "UNSEEN":
                    return SearchQuery.NotSeen;
                case "SEEN":
                    return SearchQuery.Seen;
                case "DELETED":
                    return SearchQuery.Deleted;
                case "UNDELETED":
                    return SearchQuery.NotDeleted;
                default:
                    throw new NotSupportedException("Unsupported search criteria: " + criteria);
            }
        }

        public MessageSet GetAllUids()
        {
            return Search("ALL", true);
        }

        /// <summary>
        /// When bUid is false, Chilkat reads msgId as a sequence number, but this stub ignores bUid
        /// and always takes msgId as a UID. FetchSingleHeader and Copy do the same.
        /// </summary>
        public Email FetchSingle(int msgId, bool bUid)
        {
            return Run(token =>
            {
                var uid = new UniqueId((uint)msgId);
                return new Email(Selected.GetMessage(uid, token), uid.Id);
            });
        }

        public Email FetchSingleHeader(int msgId, bool bUid)
        {
            return Run(token =>
            {
                IList<IMessageSummary> summaries = Selected.Fetch(new[] { new UniqueId((uint)msgId) }, HeaderItems, token);
                return summaries.Count > 0 ? HeaderEmail(summaries[0]) : null;
            });
        }

        public EmailBundle FetchHeaders(MessageSet messageSet)
        {
            return Run(token =>
            {
                var bundle = new EmailBundle();
                foreach (IMessageSummary summary in Selected.Fetch(messageSet.ToUniqueIds(), HeaderItems, token))
                {
                    bundle.Emails.Add(HeaderEmail(summary));
                }
                return bundle;
            });
        }

        private const MessageSummaryItems HeaderItems =
            MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.BodyStructure | MessageSummaryItems.InternalDate;

        private static Email HeaderEmail(IMessageSummary summary)
        {
            var message = new MimeKit.MimeMessage();
            Envelope envelope = summary.Envelope;
            if (envelope != null)
            {
                message.Subject = envelope.Subject;
                message.From.AddRange(envelope.From);
                message.To.AddRange(envelope.To);
                message.Cc.AddRange(envelope.Cc);
                if (envelope.Date.HasValue)
                {
                    message.Date = envelope.Date.Value;
                }
                else if (summary.InternalDate.HasValue)
                {
                    message.Date = summary.InternalDate.Value;
                }
            }

            return new Email(message, summary.UniqueId.Id)
            {
                HeaderAttachments = summary.Attachments?.ToList() ?? new List<BodyPartBasic>()
            };
        }

        public int GetMailNumAttach(Email email)
        {
            return email.HeaderAttachments?.Count ?? email.NumAttachments;
        }

        public string GetMailAttachFilename(Email email, int attachIndex)
        {
            return email.HeaderAttachments != null
                ? email.HeaderAttachments[attachIndex].FileName ?? string.Empty
                : email.GetAttachmentFilename(attachIndex);
        }

        public int GetMailAttachSize(Email email, int attachIndex)
        {
            return email.HeaderAttachments != null
                ? (int)email.HeaderAttachments[attachIndex].Octets
                : email.GetAttachmentSize(attachIndex);
        }

        public byte[] FetchAttachmentBytes(Email email, int attachIndex)
        {
            if (email.HeaderAttachments == null)
            {
                return email.GetAttachmentData(attachIndex);
            }

            return Run(token =>
            {
                var part = Selected.GetBodyPart(new UniqueId(email.Uid), email.HeaderAttachments[attachIndex], token);
                return Email.GetData(part);
            });
        }

        public bool Copy(int msgId, bool bUid, string copyToMailbox)
        {
            return Run(token =>
            {
                IMailFolder destination = Client.GetFolder(copyToMailbox, token);
                Selected.CopyTo(new UniqueId((uint)msgId), destination, token);
                return true;
            });
        }

        public bool SetFlag(int msgId, bool bUid, string flagName, int value)
        {
            var set = new MessageSet { HasUids = bUid };
            set.InsertId(msgId);
            return SetFlags(set, flagName, value);
        }

        public bool SetFlags(MessageSet messageSet, string flagName, int value)
        {
            return Run(token =>
            {
                MessageFlags flag = ParseFlag(flagName);
                var request = new StoreFlagsRequest(value != 0 ? StoreAction.Add : StoreAction.Remove, flag) { Silent = true };
                Selected.Store(messageSet.ToUniqueIds(), request, token);
                return true;
            });
        }

        /// <summary>
        /// Chilkat accepts any flag name, including keywords, but this stub parses only names of
        /// MailKit's MessageFlags, with a leading backslash dropped; any other name throws, so
        /// SetFlag and SetFlags return false.
        /// </summary>
        private static MessageFlags ParseFlag(string flagName)
        {
            return (MessageFlags)Enum.Parse(typeof(MessageFlags), (flagName ?? string.Empty).TrimStart('\\'), true);
        }

        public bool ExpungeAndClose()
        {
            return Run(token =>
            {
                Selected.Close(true, token);
                _selected = null;
                return true;
            });
        }

        public bool AppendMail(string mailbox, Email email)
        {
            return Run(token =>
            {
                IMailFolder folder = Client.GetFolder(mailbox, token);
                var request = new AppendRequest(email.GetMimeMessage(), AppendSeen ? MessageFlags.Seen : MessageFlags.None);
                UniqueId? uid = folder.Append(request, token);
                AppendUid = uid.HasValue ? (int)uid.Value.Id : 0;
                return true;
            });
        }

        #endregion

        private ImapClient Client => _client != null && _client.IsConnected
            ? _client
            : throw new InvalidOperationException("Not connected to an IMAP server.");

        private IMailFolder Selected => _selected != null && _selected.IsOpen
            ? _selected
            : throw new InvalidOperationException("No mailbox is selected.");

        /// <summary>
        /// Runs one operation: with EnableEvents, raises OnAbortCheck every HeartbeatMs and cancels
        /// the operation when a handler sets Abort. Failures are kept in LastErrorText.
        /// </summary>
        private T Run<T>(Func<CancellationToken, T> operation)
        {
            using (var cancellation = new CancellationTokenSource())
            {
                Timer heartbeat = null;
                if (EnableEvents && HeartbeatMs > 0 && OnAbortCheck != null)
                {
                    heartbeat = new Timer(_ =>
                    {
                        var args = new AbortCheckEventArgs();
                        OnAbortCheck?.Invoke(this, args);
                        if (args.Abort)
                        {
                            try
                            {
                                cancellation.Cancel();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }
                    }, null, HeartbeatMs, HeartbeatMs);
                }

                try
                {
                    T result = operation(cancellation.Token);
                    LastErrorText = string.Empty;
                    return result;
                }
                catch (Exception ex)
                {
                    LastErrorText = ex.ToString();
                    return default(T);
                }
                finally
                {
                    if (heartbeat != null)
                    {
                        using (var done = new ManualResetEvent(false))
                        {
                            heartbeat.Dispose(done);
                            done.WaitOne();
                        }
                    }
                }
            }
        }
    }
}
