/*
 * Wraps a Chilkat Imap session and a MailMan SMTP client behind methods that return EmailErrorType
 * codes. Each public IMAP method packs its inputs into an EmailBaseArgs subclass and passes it,
 * with a private worker of the same name and a priority number, to RunTask. RunTask hands the work
 * to the scheduler, and the caller then reads results and Error back out of the args. Every worker
 * starts with InitializeConnection, which lazily creates, unlocks, connects and logs in the one
 * shared _imap, and most then select a mailbox. GetMessages also links Chilkat's abort-check event
 * to the caller's cancellation and resumes paused runs with the UIDs not yet delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Security.Cryptography;
using System.Text;
using Chilkat;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using Encryption = SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data.Mail.Messages.Args;

namespace SelroLia.DOCs.Data.Mail
{
    public class EmailExchange
    {
        /// <summary>
        /// Stored once by InitializeImap. Only ChangeImapSettings replaces it, and that call also
        /// drops the live session so the next worker reconnects with the new values.
        /// </summary>
        private IMapSettings _imapSettings;
        /// <summary>
        /// Read only when SendMessage first builds _smtp, so ChangeSmtpSettings disposes _smtp to
        /// make new values take effect.
        /// </summary>
        private SmtpSettings _smtpSettings;

        /// <summary>
        /// The single IMAP session shared by every worker. InitializeConnection creates it, and
        /// ChangeImapSettings or Stop releases it.
        /// </summary>
        private Imap _imap;
        private MailMan _smtp;

        /// <summary>
        /// Flag names passed to SetFlags and SetFlag. Seen carries the read state, and Deleted
        /// marks messages for removal by the next ExpungeAndClose.
        /// </summary>
        private const string _seenFlag = "Seen";
        private const string _deletedFlag = "Deleted";
        /// <summary>
        /// Unlock code for both the Imap and MailMan components. An unlock failure comes back as
        /// ComponentLocked, or as false from the static CheckConnection.
        /// </summary>
        private const string _key = "<chilkat-unlock-code>";

        /// <summary>
        /// Guards _isCancellationRequested, which GetMessages installs and clears and
        /// OnImapAbortCheck reads.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Reset by GetMessages and SendMessage. It is set to SendMessageFailed only when building
        /// or sending an email throws; all other failures are returned rather than stored here.
        /// </summary>
        private EmailErrorType _lastError;
        private TaskScheduler _scheduler;
        /// <summary>
        /// Non-null only while the GetMessages worker runs. OnImapAbortCheck calls it to decide
        /// whether the current fetch should be aborted.
        /// </summary>
        private Func<bool> _isCancellationRequested;
        /// <summary>
        /// True only around a single FetchSingle call, which limits aborts to that window. It is
        /// volatile because the abort-check event handler reads it.
        /// </summary>
        private volatile bool _messageFetching;
        /// <summary>
        /// Set after an aborted fetch or a password change. InitializeConnection then disconnects
        /// once, so the session is rebuilt from scratch.
        /// </summary>
        private bool _needReconnect;
        /// <summary>
        /// Turns true after the first ListMailboxes call. From then on GetFolderSeparator trusts
        /// Chilkat's SeparatorChar instead of returning the '/' default.
        /// </summary>
        private bool _isMailBoxesChecked;

        /// <summary>
        /// Arguments for the RenameFolder worker. Two instances are equal when both names match,
        /// and comparison with any other object type falls back to the base Equals.
        /// </summary>
        private class RenameFolderArgs : EmailBaseArgs
        {
            public string OldName { get; set; }
            public string NewName { get; set; }
            public override bool Equals(object obj)
            {
                return (obj is RenameFolderArgs args) ?
                    (args.OldName == OldName && args.NewName == NewName) :
                    base.Equals(obj);
            }

            public override int GetHashCode()
            {
                // XOR of both name hashes, with null counting as 0. Swapping old and new gives the
                // same hash, and Equals still tells the two apart.
                return (OldName != null ? OldName.GetHashCode() : 0) ^ (NewName != null ? NewName.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Each instance owns its scheduler. Once Stop disposes it, RunTask returns at once and
        /// leaves every args object at its defaults.
        /// </summary>
        public EmailExchange()
        {
            _scheduler = new TaskScheduler();
        }

        /// <summary>
        /// Each setting is stored only if none is stored yet, because the Initialize methods ignore
        /// later values.
        /// </summary>
        public EmailExchange(IMapSettings imapSettings, SmtpSettings smtpSettings) : this()
        {
            InitializeImap(imapSettings);
            InitializeSmtp(smtpSettings);
        }

        /// <summary>
        /// A second call with different settings is silently ignored, so use ChangeImapSettings to
        /// replace them. Passing null leaves the slot open for a later call.
        /// </summary>
        public void InitializeImap(IMapSettings settings)
        {
            if (_imapSettings == null)
            {
                _imapSettings = settings;
            }
        }

        /// <summary>
        /// Same once-only rule as InitializeImap. ChangeSmtpSettings is the way to replace a stored
        /// value.
        /// </summary>
        public void InitializeSmtp(SmtpSettings settings)
        {
            if (_smtpSettings == null)
            {
                _smtpSettings = settings;
            }
        }

        /// <summary>
        /// Applies the once-only rule to both protocols; either half may already be set and stay
        /// unchanged.
        /// </summary>
        public void Initialize(IMapSettings imapSettings, SmtpSettings smtpSettings)
        {
            InitializeImap(imapSettings);
            InitializeSmtp(smtpSettings);
        }

        public bool IsImapInitialized => _imapSettings != null;

        public bool IsSmtpInitialized => _smtpSettings != null;

        /// <summary>
        /// Registers the resolver when the type is first used, so the Chilkat wrapper assembly can
        /// be found in a bitness-specific subfolder instead of the application folder.
        /// </summary>
        static EmailExchange()
        {
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        /// <summary>
        /// Handles only requests whose name contains ChilkatDotNet4 and returns null for others
        /// before the try block, so those keep the handler subscribed. It looks for Chilkat.x64 or
        /// Chilkat.x32, matching the process bitness, first next to the executing assembly and then
        /// under the application base's bin folder. For example, a 64-bit process tries
        /// Chilkat.x64\ChilkatDotNet4.dll. The finally block unsubscribes after the first
        /// ChilkatDotNet4 request whether or not the file was found, so the search happens at most
        /// once.
        /// </summary>
        private static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.IndexOf("ChilkatDotNet4", StringComparison.CurrentCultureIgnoreCase) < 0)
            {
                return null;
            }

            try
            {
                string path = Path.Combine(
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    $@"Chilkat.x{(Environment.Is64BitProcess ? "64" : "32")}\ChilkatDotNet4.dll"
                );

                if (!File.Exists(path))
                {
                    path = Path.Combine(
                        AppDomain.CurrentDomain.BaseDirectory,
                        "bin",
                        $@"Chilkat.x{(Environment.Is64BitProcess ? "64" : "32")}\ChilkatDotNet4.dll"
                    );
                }

                if (File.Exists(path))
                {
                    // The current directory is changed for the whole process and stays changed
                    // after the load returns.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(path));
                    return AppDomain.CurrentDomain.Load(
                        System.Reflection.AssemblyName.GetAssemblyName(path)
                    );
                }

                return null;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }
        }

        /// <summary>
        /// Probes a server and credentials with a new Imap object that shares nothing with any
        /// instance's session. Implicit mode sets Ssl, Explicit sets StartTls, and any other mode
        /// connects in plain text. It returns false at the first failing step (unlock, connect or
        /// login) and true only after a successful login.
        /// </summary>
        public static bool CheckConnection(string serverName, int port, SSLMode sslMode, string login, string password)
        {
            Imap imap = new Imap();
            if (!imap.UnlockComponent(_key))
            {
                return false;
            }

            switch (sslMode)
            {
                case SSLMode.Implicit:
                    imap.Ssl = true;
                    break;
                case SSLMode.Explicit:
                    imap.StartTls = true;
                    break;
            }

            imap.Port = port;

            if (!imap.Connect(serverName))
            {
                return false;
            }

            if (!imap.Login(login, password))
            {
                return false;
            }

            return true;
        }

        public EmailErrorType LastError => _lastError;

        /// <summary>
        /// False until some worker has run InitializeConnection and created _imap.
        /// </summary>
        public bool IsConnected()
        {
            return _imap != null && _imap.IsConnected();
        }

        public bool IsLoggedIn()
        {
            return _imap != null && _imap.IsLoggedIn();
        }

        #region Connection

        /// <summary>
        /// Brings _imap to a connected, logged-in state and reports the first failed step as an
        /// EmailError. On first use it creates the client with events enabled so OnAbortCheck is
        /// raised, a 100 ms heartbeat for frequent abort checks, PeekMode so fetches do not set
        /// Seen, and AppendSeen off. Steps already done are skipped: unlock runs only if locked,
        /// connect only if not connected, and login only if not logged in.
        /// </summary>
        private EmailError InitializeConnection()
        {
            if (_imap == null)
            {
                _imap = new Imap
                {
                    EnableEvents = true,
                    HeartbeatMs = 100,
                    AppendSeen = false,
                    SearchCharset = "AUTO",
                    PeekMode = true
                };

                _imap.OnAbortCheck += OnImapAbortCheck;
            }

            bool unlocked = true;
            if (!_imap.IsUnlocked())
            {
                unlocked = _imap.UnlockComponent(_key);
            }

            if (!unlocked)
            {
                return new EmailError
                {
                    ErrorType = EmailErrorType.ComponentLocked,
                    Text = _imap.LastErrorText
                };
            }

            // A pending reconnect drops the current session, so the steps below connect and log in
            // again with the current settings and password.
            if (_needReconnect)
            {
                _imap.Disconnect();
                _needReconnect = false;
            }

            if (!_imap.IsConnected())
            {
                // Missing settings raise an exception here instead of returning an EmailError.
                if (_imapSettings == null)
                {
                    throw new NullReferenceException("Imap settings are null");
                }

                // SSL options are set on the shared object and never cleared, so they carry over
                // to later reconnects. Any mode other than Implicit or Explicit leaves them
                // unchanged. AutoFix is turned off only in implicit mode.
                switch (_imapSettings.SSLMode)
                {
                    case SSLMode.Implicit:
                        _imap.Ssl = true;
                        _imap.AutoFix = false;
                        break;
                    case SSLMode.Explicit:
                        _imap.StartTls = true;
                        break;
                }

                _imap.Port = _imapSettings.Port;

                if (!_imap.Connect(_imapSettings.ServerName))
                {
                    return new EmailError
                    {
                        ErrorType = EmailErrorType.ConnectionFailed,
                        Text = _imap.LastErrorText
                    };
                }
            }

            // The stored password is encrypted bytes and is decrypted only for this login call.
            if (!_imap.IsLoggedIn() && !_imap.Login(_imapSettings.Login, GetPassword(_imapSettings.Password)))
            {
                return new EmailError
                {
                    ErrorType = EmailErrorType.LoginFailed,
                    Text = _imap.LastErrorText
                };
            }

            return new EmailError
            {
                ErrorType = EmailErrorType.None
            };
        }

        /// <summary>
        /// Raised by Chilkat during long operations at the HeartbeatMs interval. It returns at once
        /// unless a single-message fetch is in progress. Otherwise it asks the delegate installed
        /// by GetMessages, and with no delegate Abort keeps its incoming value. The result is
        /// copied into _needReconnect, so an aborted fetch makes the next InitializeConnection
        /// start a fresh session.
        /// </summary>
        private void OnImapAbortCheck(object sender, AbortCheckEventArgs args)
        {
            if (!_messageFetching)
            {
                return;
            }

            lock (_syncRoot)
            {
                if (_isCancellationRequested != null)
                {
                    args.Abort = _isCancellationRequested();
                }

                _needReconnect = args.Abort;
            }
        }

        /// <summary>
        /// Replaces the stored encrypted password and flags a reconnect, then runs
        /// InitializeConnection directly on the calling thread rather than through the scheduler.
        /// With no settings stored, nothing changes before the connection check.
        /// </summary>
        public EmailErrorType Relogin(byte[] newPassword)
        {
            if (_imapSettings != null)
            {
                _imapSettings.Password = newPassword;
                _needReconnect = true;
            }

            return CheckConnection().ErrorType;
        }

        /// <summary>
        /// Calls InitializeConnection directly and, unlike Relogin, returns Chilkat's error text as
        /// well as the error type.
        /// </summary>
        public EmailError CheckConnection()
        {
            return InitializeConnection();
        }

        /// <summary>
        /// If Stop has already disposed the scheduler, nothing runs: folders is null and the
        /// returned error is the args' default.
        /// </summary>
        public EmailErrorType GetFolders(out string[] folders)
        {
            var methodArgs = new GetFoldersArgs();

            RunTask(methodArgs, GetFolders, 3);
            folders = methodArgs.Result;

            return methodArgs.Error;
        }

        /// <summary>
        /// Lists every mailbox using reference "" and pattern "*". The checked flag is set even if
        /// ListMailboxes returned null. With OnlyCheckFolders the method stops right after listing,
        /// which lets GetFolderSeparator learn the separator without building the name array.
        /// </summary>
        private void GetFolders(EmailBaseArgs args)
        {
            if (!(args is GetFoldersArgs methodArgs))
            {
                return;
            }

            EmailError connectionResult = InitializeConnection();
            if (connectionResult.ErrorType != EmailErrorType.None)
            {
                args.Error = connectionResult.ErrorType;
                return;
            }

            Mailboxes mailboxes = _imap.ListMailboxes("", "*");
            _isMailBoxesChecked = true;

            if (methodArgs.OnlyCheckFolders)
            {
                return;
            }

            List<string> folders = new List<string>();
            if (mailboxes != null && mailboxes.Count > 0)
            {
                for (int i = 0; i < mailboxes.Count; i++)
                {
                    folders.Add(mailboxes.GetName(i));
                }
            }

            methodArgs.Result = folders.ToArray();
        }

        #endregion

        #region DownloadAttachment

        /// <summary>
        /// Downloads one attachment by UID and index. data stays null if the worker fails early or
        /// the header cannot be fetched.
        /// </summary>
        public EmailErrorType DownloadFile(string folder, int uid, int attachmentIndex, out byte[] data)
        {
            var methodArgs = new DownloadFileArgs
            {
                Uid = uid,
                AttachmentIndex = attachmentIndex,
                Folder = folder
            };

            RunTask(methodArgs, DownloadFile, 3);

            data = methodArgs.Data;

            return methodArgs.Error;
        }

        private void DownloadFile(EmailBaseArgs args)
        {
            if (!(args is DownloadFileArgs methodArgs))
            {
                return;
            }

            var connectionResult = InitializeConnection();
            if (connectionResult.ErrorType != EmailErrorType.None)
            {
                args.Error = connectionResult.ErrorType;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(methodArgs.Folder);

            if (folderResult != EmailErrorType.None)
            {
                methodArgs.Error = folderResult;
                return;
            }

            // Only the header is fetched by UID, and FetchAttachmentBytes then downloads just the
            // attachment at the given index.
            var header = _imap.FetchSingleHeader(methodArgs.Uid, true);
            if (header != null)
            {
                methodArgs.Data = _imap.FetchAttachmentBytes(header, methodArgs.AttachmentIndex);
            }
        }

        #endregion

        #region DownloadBody

        /// <summary>
        /// Returns either HTML with its inline images or plain text. All outputs keep their
        /// defaults when the message has neither body or the worker fails.
        /// </summary>
        public EmailErrorType DownloadBody(string folder, int uid, out string body, out bool isHtmlBody, out FileAttachment[] htmlImages)
        {
            var methodArgs = new DownloadBodyArgs
            {
                Uid = uid,
                Folder = folder
            };

            RunTask(methodArgs, DownloadBody, 3);
            body = methodArgs.Body;
            isHtmlBody = methodArgs.IsHtmlBody;
            htmlImages = methodArgs.HtmlImages;

            return methodArgs.Error;
        }

        /// <summary>
        /// Fetches the full message by UID and prefers an HTML body over plain text. For HTML,
        /// image parts come from related items, keyed by Content-ID or else by filename, and from
        /// attachments that have a Content-ID. Each image is written to a temporary file by
        /// GetHtmlImageAttachment. Parts with no id, no data or invalid file-name characters are
        /// skipped, and a message with neither body leaves Body null.
        /// </summary>
        private void DownloadBody(EmailBaseArgs args)
        {
            if (!(args is DownloadBodyArgs methodArgs))
            {
                return;
            }

            var connectionResult = InitializeConnection();
            if (connectionResult.ErrorType != EmailErrorType.None)
            {
                methodArgs.Error = connectionResult.ErrorType;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(methodArgs.Folder);
            if (folderResult != EmailErrorType.None)
            {
                methodArgs.Error = folderResult;
                return;
            }

            // Turned off only for this fetch; the finally block sets it back to true even when
            // FetchSingle throws.
            _imap.AutoDownloadAttachments = false;

            try
            {
                var email = _imap.FetchSingle(methodArgs.Uid, true);
                if (email == null)
                {
                    return;
                }

                if (email.HasHtmlBody())
                {
                    List<FileAttachment> htmlImages = new List<FileAttachment>(0);

                    methodArgs.IsHtmlBody = true;
                    methodArgs.Body = email.GetHtmlBody();

                    if (email.NumRelatedItems > 0)
                    {
                        for (int i = 0; i < email.NumRelatedItems; i++)
                        {
                            if (!IsImageContentType(email.GetRelatedContentType(i)))
                            {
                                continue;
                            }

                            string id = email.GetRelatedContentID(i);

                            if (string.IsNullOrEmpty(id))
                            {
                                id = email.GetRelatedFilename(i);
                            }

                            if (string.IsNullOrEmpty(id))
                            {
                                continue;
                            }

                            var data = email.GetRelatedData(i);

                            if (data == null || data.Length == 0)
                            {
                                continue;
                            }

                            var image = GetHtmlImageAttachment(id, data);

                            if (image != null)
                            {
                                // Keys are the part's 1-based position in its own list. For
                                // example, related item 0 and attachment 0 both get key 1, so the
                                // two loops can produce the same key number.
                                image.Key = new PrimaryKey(i + 1);
                                htmlImages.Add(image);
                            }
                        }
                    }

                    if (email.NumAttachments > 0)
                    {
                        for (int i = 0; i < email.NumAttachments; i++)
                        {
                            if (!IsImageContentType(email.GetAttachmentContentType(i)))
                            {
                                continue;
                            }

                            string id = email.GetAttachmentContentID(i);

                            if (string.IsNullOrEmpty(id))
                            {
                                continue;
                            }

                            var data = email.GetAttachmentData(i);

                            if (data == null || data.Length == 0)
                            {
                                continue;
                            }

                            if (data != null && data.Length > 0)
                            {
                                var image = GetHtmlImageAttachment(id, data);

                                if (image != null)
                                {
                                    image.Key = new PrimaryKey(i + 1);
                                    htmlImages.Add(image);
                                }
                            }
                        }
                    }

                    methodArgs.HtmlImages = htmlImages.ToArray();
                }
                else if (email.HasPlainTextBody())
                {
                    methodArgs.IsHtmlBody = false;
                    methodArgs.Body = email.GetPlainTextBody();
                }
            }
            finally
            {
                _imap.AutoDownloadAttachments = true;
            }
        }

        #endregion

        #region GetFolderSeparator

        /// <summary>
        /// When the mailbox list has not been fetched yet, it calls the GetFolders worker directly
        /// on the calling thread, bypassing the scheduler. If that listing never succeeded, for
        /// example because login failed, the result is '/'. Otherwise it takes the first character
        /// of Chilkat's SeparatorChar, and an empty string yields '\0'.
        /// </summary>
        public char GetFolderSeparator()
        {
            if (!_isMailBoxesChecked)
            {
                GetFolders(new GetFoldersArgs
                {
                    OnlyCheckFolders = true
                });
            }

            return _isMailBoxesChecked
                ? _imap.SeparatorChar.FirstOrDefault()
                : '/';
        }

        #endregion

        #region Messages

        /// <summary>
        /// Callers reach this only after InitializeConnection succeeded, so _imap and _imapSettings
        /// are set. On failure it appends the login, the current time, the folder, the connection
        /// and login states and Chilkat's error text to a log file, then returns
        /// SelectMailboxFailed.
        /// </summary>
        private EmailErrorType SelectMailBox(string folderName)
        {
            if (!_imap.SelectMailbox(folderName))
            {
                string err = _imap.LastErrorText;
                // The log file sits in the user's temp folder, is named after the login (a login
                // abc writes Exchange(abc).log) and is opened in append mode.
                using (StreamWriter writer = new StreamWriter(Path.Combine(Path.GetTempPath(), $"Exchange({_imapSettings.Login}).log"), true))
                {
                    writer.WriteLine("{0}({1}): Папка - {2}, Connected - {3}, LoggedIn - {4}", _imapSettings.Login, DateTime.Now, folderName, _imap.IsConnected(), _imap.IsLoggedIn());
                    writer.WriteLine(err);
                }
                return EmailErrorType.SelectMailboxFailed;
            }

            return EmailErrorType.None;
        }

        /// <summary>
        /// uids is null when the worker fails before searching; otherwise it holds the distinct
        /// unread UIDs in no guaranteed order.
        /// </summary>
        public EmailErrorType GetFolderUnreadMessagesUids(string folderName, out List<int> uids)
        {
            var methodArgs = new FolderUidsArgs
            {
                FolderName = folderName
            };
            RunTask(methodArgs, GetFolderUnreadMessagesUids, 3);
            uids = methodArgs.Uids;

            return methodArgs.Error;
        }

        private void GetFolderUnreadMessagesUids(EmailBaseArgs a)
        {
            if (!(a is FolderUidsArgs args))
                return;

            var connectionResult = InitializeConnection();
            if (connectionResult.ErrorType != EmailErrorType.None)
            {
                a.Error = connectionResult.ErrorType;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(args.FolderName);
            if (folderResult != EmailErrorType.None)
            {
                a.Error = folderResult;
                return;
            }
            HashSet<int> uids = new HashSet<int>();

            // The true argument makes Search return UIDs rather than sequence numbers. Negative
            // ids are dropped, and the HashSet removes duplicates.
            var messages = _imap.Search("UNSEEN", true);
            if (messages != null)
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    var uid = messages.GetId(i);
                    if (uid >= 0)
                    {
                        uids.Add(uid);
                    }
                }
            }
            args.Uids = uids.ToList();
        }

        public EmailErrorType GetFolderUids(string folderName, out List<int> uids)
        {
            var methodArgs = new FolderUidsArgs
            {
                FolderName = folderName
            };
            RunTask(methodArgs, GetFolderUids, 3);
            uids = methodArgs.Uids;

            return methodArgs.Error;
        }

        /// <summary>
        /// Same steps as the unread variant, but collects every UID in the selected mailbox through
        /// GetAllUids.
        /// </summary>
        private void GetFolderUids(EmailBaseArgs a)
        {
            if (!(a is FolderUidsArgs args))
                return;

            var connectionResult = InitializeConnection();
            if (connectionResult.ErrorType != EmailErrorType.None)
            {
                a.Error = connectionResult.ErrorType;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(args.FolderName);
            if (folderResult != EmailErrorType.None)
            {
                a.Error = folderResult;
                return;
            }
            HashSet<int> uids = new HashSet<int>();

            var messages = _imap.GetAllUids();
            if (messages != null)
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    var uid = messages.GetId(i);
                    if (uid >= 0)
                    {
                        uids.Add(uid);
                    }
                }
            }
            args.Uids = uids.ToList();
        }

        /// <summary>
        /// Streams each message to resultAction instead of returning a list, at priority 0. A run
        /// that ends with Paused set counts as a pause rather than an end. The next run uses
        /// NotLoadedUids when the worker recorded them (otherwise the full list again) and clears
        /// the cancel flag. For example, with uids 5, 9 and 12, a pause after 12 was delivered
        /// resumes with 9 and 5. The loop ends when a run finishes without Paused.
        /// </summary>
        public EmailErrorType GetMessages(string folderName, int[] uids, CancellationToken token, Action<MailMessage, CancellationToken> resultAction, bool onlyHeaders = false)
        {
            var methodArgs = new GetMessagesArgs
            {
                FolderName = folderName,
                Uids = uids,
                Token = token,
                ResultAction = resultAction,
                OnlyHeaders = onlyHeaders
            };

            bool paused = false;
            do
            {
                RunTask(methodArgs, GetMessages, 0, out paused);
                if(paused){
                    if (methodArgs.NotLoadedUids != null)
                    {
                        methodArgs.Uids = methodArgs.NotLoadedUids;
                    }
                    methodArgs.IsCancellationRequested = false;
                }
            }
            while (paused);

            return methodArgs.Error;
        }

        /// <summary>
        /// Unlike the other workers, it throws on a wrong args type, and a null ResultAction
        /// returns quietly. UIDs are processed highest first. Cancellation, from the token or from
        /// the args flag, is checked before each batch or fetch, after the fetch and just before
        /// delivery. When Paused is set at a check, NotLoadedUids becomes every UID not yet
        /// delivered.
        /// </summary>
        private void GetMessages(EmailBaseArgs args)
        {
            _lastError = EmailErrorType.None;

            if (!(args is GetMessagesArgs methodArgs))
            {
                throw new ArgumentException(nameof(args));
            }

            if (methodArgs.ResultAction == null)
            {
                return;
            }

            var connectionResult = InitializeConnection();

            if (connectionResult.ErrorType != EmailErrorType.None)
            {
                methodArgs.Error = connectionResult.ErrorType;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(methodArgs.FolderName);

            if (folderResult != EmailErrorType.None)
            {
                methodArgs.Error = folderResult;
                return;
            }

            // A sorted copy leaves methodArgs.Uids untouched. Except against loaded later gives
            // the remaining UIDs in this same descending order.
            var uids = new List<int>(methodArgs.Uids.OrderByDescending(e => e));
            var unread = new List<int>();
            var loaded = new List<int>();

            // Unread UIDs are collected once, before any fetch. A message outside this set gets
            // the current time as ReadDate, and an unread one gets null.
            SearchUids("UNSEEN", unread);

            lock (_syncRoot)
            {
                // Installed under the lock so OnImapAbortCheck sees either no delegate or a
                // complete one. The outer finally removes it on every exit path.
                _isCancellationRequested = () => methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested;
            }
            try
            {
                // Header-only mode fetches headers for each part produced by SplitBySegments(25),
                // using one UID MessageSet per FetchHeaders call. Attachments are listed by name
                // and size only, with no file data saved.
                if (methodArgs.OnlyHeaders)
                {
                    foreach (var part in uids.SplitBySegments(25))
                    {
                        if (methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested)
                        {
                            if (args.Paused)
                            {
                                methodArgs.NotLoadedUids = uids.Except(loaded).ToArray();
                            }
                            return;
                        }

                        EmailBundle emails = null;

                        try
                        {
                            MessageSet messageSet = new MessageSet()
                            {
                                HasUids = true
                            };

                            part.ForEach(u => messageSet.InsertId(u));

                            emails = _imap.FetchHeaders(messageSet);
                        }
                        finally
                        {
                            _messageFetching = false;
                        }

                        if (emails != null)
                        {
                            for (int i = 0; i < emails.MessageCount; i++)
                            {
                                if (methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested)
                                {
                                    break;
                                }

                                var email = emails.GetEmail(i);

                                if (email != null)
                                {
                                    var uid = email.GetImapUid();

                                    // Entries whose UID reads as 0 are neither delivered nor
                                    // counted as loaded.
                                    if (uid != 0)
                                    {
                                        MailMessage message = new MailMessage
                                        {
                                            Subject = email.Subject,
                                            SentDate = email.LocalDate,
                                            ReceivedDate = email.LocalDate,
                                            ReadDate = !unread.Contains(uid) ? DateTime.Now : (DateTime?)null,
                                            Uid = uid
                                        };

                                        for (int j = 0; j < _imap.GetMailNumAttach(email); j++)
                                        {
                                            string attachmentFileName = _imap.GetMailAttachFilename(email, j);

                                            if (string.IsNullOrEmpty(attachmentFileName))
                                            {
                                                // Unnamed attachments get a position-based name
                                                // padded to three characters, so the third one
                                                // becomes "File  3" with two spaces.
                                                attachmentFileName = "File" + (j + 1).ToString().PadLeft(3, ' ');
                                            }

                                            // При использовании параметра OnlyHeaders сохранить на диск файлы не получается, следовательно добавляем в сообщение тольо вложения заполненные значениями с сервера

                                            if (message.Attachments == null)
                                            {
                                                message.Attachments = new List<Attachment>();
                                            }

                                            // Key is the 1-based attachment position, and Size
                                            // comes from the header data, since nothing is
                                            // downloaded in this mode.
                                            FileAttachment attachment = new FileAttachment
                                            {
                                                FileName = attachmentFileName,
                                                Guid = Guid.NewGuid(),
                                                Key = new PrimaryKey(j + 1),
                                                Size = _imap.GetMailAttachSize(email, j)
                                            };
                                            message.Attachments.Add(attachment);
                                            message.AttachmentCount++;
                                            message.VisibleAttachmentCount++;
                                        }

                                        if (!string.IsNullOrEmpty(email.FromAddress))
                                        {
                                            // From is filled only when an address exists, and its
                                            // Name can still end up empty if the address fails to
                                            // parse.
                                            message.From = new MailAddress
                                            {
                                                Name = GetValidAddressString(email.FromAddress, email.FromName),
                                                Type = MessageAddressType.From
                                            };
                                        }

                                        if (message.Addresses == null)
                                        {
                                            message.Addresses = new MailAddressCollection();
                                        }

                                        for (int j = 0; j < email.NumTo; j++)
                                        {
                                            message.Addresses.Add(new MailAddress
                                            {
                                                Name = GetValidAddressString(email.GetToAddr(j), email.GetToName(j)),
                                                Type = MessageAddressType.To
                                            });
                                        }

                                        for (int j = 0; j < email.NumCC; j++)
                                        {
                                            message.Addresses.Add(new MailAddress
                                            {
                                                Name = GetValidAddressString(email.GetCcAddr(j), email.GetCcName(j)),
                                                Type = MessageAddressType.Copy
                                            });
                                        }

                                        // Last check before delivery. A message built but not
                                        // delivered is not in loaded, so a resumed run fetches it
                                        // again.
                                        if (methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested)
                                        {
                                            if (args.Paused)
                                            {
                                                methodArgs.NotLoadedUids = uids.Except(loaded).ToArray();
                                            }
                                            break;
                                        }
                                      
                                        // Only messages that reached the callback are recorded as
                                        // loaded, which is what NotLoadedUids is computed from.
                                        methodArgs.ResultAction(message, methodArgs.Token);
                                        loaded.Add(uid);
                                    }
                                }
                            }
                        }
                    }

                    // Header mode ends here; the loop below runs only when OnlyHeaders is false.
                    return;
                }

                // uids is already in descending order, so ordering it again keeps the same
                // sequence.
                foreach (int uid in uids.OrderByDescending(e => e))
                {
                    if (methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested)
                    {
                        if (args.Paused)
                        {
                            methodArgs.NotLoadedUids = uids.Except(loaded).ToArray();
                        }
                        break;
                    }

                    // Opens the window in which OnImapAbortCheck may abort. The finally block
                    // closes it even if FetchSingle throws.
                    _messageFetching = true;
                    var email = (Email)null;

                    try
                    {
                        email = _imap.FetchSingle(uid, true);
                    }
                    finally
                    {
                        _messageFetching = false;
                    }

                    if (email != null)
                    {
                        if (methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested)
                        {
                            if (args.Paused)
                            {
                                methodArgs.NotLoadedUids = uids.Except(loaded).ToArray();
                            }
                            break;
                        }

                        MailMessage message = new MailMessage
                        {
                            Subject = email.Subject,
                            SentDate = email.LocalDate,
                            ReceivedDate = email.LocalDate,
                            ReadDate = !unread.Contains(uid) ? DateTime.Now : (DateTime?)null,
                            Uid = uid
                        };

                        // HTML wins over plain text. Inline images are added through
                        // AddHtmlImageAttachment, so they raise AttachmentCount but not
                        // VisibleAttachmentCount.
                        if (email.HasHtmlBody())
                        {
                            message.BodyType = MailBodyType.Html;
                            message.Body = email.GetHtmlBody();

                            if (email.NumRelatedItems > 0)
                            {
                                for (int i = 0; i < email.NumRelatedItems; i++)
                                {
                                    if (!IsImageContentType(email.GetRelatedContentType(i)))
                                    {
                                        continue;
                                    }

                                    string id = email.GetRelatedContentID(i);

                                    if (string.IsNullOrEmpty(id))
                                    {
                                        id = email.GetRelatedFilename(i);
                                    }

                                    if (string.IsNullOrEmpty(id))
                                    {
                                        continue;
                                    }

                                    var data = email.GetRelatedData(i);

                                    if (data == null || data.Length == 0)
                                    {
                                        continue;
                                    }

                                    AddHtmlImageAttachment(message, id, data);
                                }
                            }

                            if (email.NumAttachments > 0)
                            {
                                for (int i = 0; i < email.NumAttachments; i++)
                                {
                                    if (!IsImageContentType(email.GetAttachmentContentType(i)))
                                    {
                                        continue;
                                    }

                                    string id = email.GetAttachmentContentID(i);

                                    if (string.IsNullOrEmpty(id))
                                    {
                                        continue;
                                    }

                                    var data = email.GetAttachmentData(i);

                                    if (data == null || data.Length == 0)
                                    {
                                        continue;
                                    }

                                    AddHtmlImageAttachment(message, id, data);
                                }
                            }
                        }
                        else if (email.HasPlainTextBody())
                        {
                            message.BodyType = MailBodyType.Text;
                            message.Body = email.GetPlainTextBody();
                        }

                        // Regular attachments. A part that has a Content-ID and an image type is
                        // skipped here. Every other part is saved into the session temp directory
                        // under a sanitized name.
                        if (email.NumAttachments > 0)
                        {
                            string sessionTempDirectory = FilesManager.SessionTempDirectory;

                            for (int i = 0; i < email.NumAttachments; i++)
                            {
                                if (!string.IsNullOrEmpty(email.GetAttachmentContentID(i)) &&
                                    IsImageContentType(email.GetAttachmentContentType(i)))
                                {
                                    continue;
                                }

                                string originalFileName = email.GetAttachmentFilename(i);
                                // The name is sanitized first, so the saved file and the
                                // File.Exists check below use the same name. For example,
                                // "..\a:b.txt" becomes "a_b.txt" on Windows.
                                string attachmentFileName = GetAttachmentFileName(originalFileName);

                                if (attachmentFileName != originalFileName)
                                {
                                    // Renaming the part inside the Email object makes
                                    // SaveAttachedFile write under the sanitized name.
                                    email.SetAttachmentFilename(i, attachmentFileName);
                                }

                                // Parts that fail to save are skipped without recording an error.
                                if (!email.SaveAttachedFile(i, sessionTempDirectory))
                                {
                                    continue;
                                }

                                Guid attachmentGuid = Guid.NewGuid();
                                string filePath = Path.Combine(sessionTempDirectory, attachmentFileName);

                                if (File.Exists(filePath))
                                {
                                    // Unlike header mode, the Key here is a default PrimaryKey
                                    // rather than the attachment's position. The entry is added
                                    // only if the saved file is found on disk.
                                    FileAttachment attachment = new FileAttachment
                                    {
                                        FileName = attachmentFileName,
                                        Guid = attachmentGuid,
                                        Key = new PrimaryKey(),
                                        Size = email.GetAttachmentSize(i)
                                    };

                                    if (message.Attachments == null)
                                    {
                                        message.Attachments = new List<Attachment>();
                                    }

                                    message.Attachments.Add(attachment);
                                    message.AttachmentCount++;
                                    message.VisibleAttachmentCount++;
                                }
                            }
                        }

                        // Sender and recipients are converted the same way as in header mode: From
                        // only when an address exists, then To and CC entries in server order.
                        if (!string.IsNullOrEmpty(email.FromAddress))
                        {
                            message.From = new MailAddress
                            {
                                Name = GetValidAddressString(email.FromAddress, email.FromName),
                                Type = MessageAddressType.From
                            };
                        }

                        if (message.Addresses == null)
                        {
                            message.Addresses = new MailAddressCollection();
                        }

                        for (int i = 0; i < email.NumTo; i++)
                        {
                            message.Addresses.Add(new MailAddress
                            {
                                Name = GetValidAddressString(email.GetToAddr(i), email.GetToName(i)),
                                Type = MessageAddressType.To
                            });
                        }

                        for (int i = 0; i < email.NumCC; i++)
                        {
                            message.Addresses.Add(new MailAddress
                            {
                                Name = GetValidAddressString(email.GetCcAddr(i), email.GetCcName(i)),
                                Type = MessageAddressType.Copy
                            });
                        }

                        if (methodArgs.Token.IsCancellationRequested || methodArgs.IsCancellationRequested)
                        {
                            if (args.Paused)
                            {
                                methodArgs.NotLoadedUids = uids.Except(loaded).ToArray();
                            }
                            break;
                        }

                        // Delivered UIDs are recorded so a pause can compute NotLoadedUids from
                        // what remains.
                        methodArgs.ResultAction(message, methodArgs.Token);
                        
                        loaded.Add(uid);

                    }

                }
            }
            finally
            {
                // Clearing the delegate under the lock stops OnImapAbortCheck from using this
                // run's token after the worker has returned.
                lock (_syncRoot)
                {
                    _isCancellationRequested = null;
                }
            }
        }

        /// <summary>
        /// Strips a leading mailto:, or a whole 'mailto:...' wrapper in single quotes (8 leading
        /// characters and the final quote), then formats address and display name through
        /// System.Net.Mail.MailAddress. An address that raises FormatException gives an empty
        /// string instead of an exception.
        /// </summary>
        private static string GetValidAddressString(string address, string displayName)
        {
            System.Net.Mail.MailAddress val = null;

            if (address.StartsWith("mailto:"))
            {
                address = address.Remove(0, 7);
            }

            else if (address.StartsWith("'mailto:") && address.EndsWith("'"))
            {
                address = address.Remove(0, 8);

                address = address.Remove(address.Length - 1, 1);
            }

            try
            {
                val = new System.Net.Mail.MailAddress(address, displayName);
            }
            catch (FormatException)
            {

            }

            return val != null ? val.ToString() : string.Empty;
        }

        /// <summary>
        /// Keeps only the text after the last '\' or '/', replaces each character invalid in file
        /// names with '_', and turns a name made only of dots into underscores, so ".." becomes
        /// "__". Null or empty input is returned unchanged.
        /// </summary>
        private static string GetAttachmentFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            int index = fileName.LastIndexOfAny(new[] { '\\', '/' });
            if (index >= 0)
            {
                fileName = fileName.Substring(index + 1);
            }

            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }

            if (fileName.Length > 0 && fileName.Trim('.').Length == 0)
            {
                fileName = fileName.Replace('.', '_');
            }

            return fileName;
        }

        /// <summary>
        /// Exact, case-sensitive match against a fixed list; a value with parameters or in upper
        /// case does not count as an image.
        /// </summary>
        private static bool IsImageContentType(string contentType)
        {
            switch (contentType)
            {
                case "image/gif":
                case "image/png":
                case "image/jpeg":
                case "image/tiff":
                case "image/pjpeg":
                case "image/svg+xml":
                case "image/vnd.microsoft.icon":
                case "image/vnd.wap.wbmp":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Images raise AttachmentCount only, while regular attachments also raise
        /// VisibleAttachmentCount. Null from GetHtmlImageAttachment adds nothing.
        /// </summary>
        private static void AddHtmlImageAttachment(MailMessage message, string fileName, byte[] data)
        {
            var attachment = GetHtmlImageAttachment(fileName, data);

            if (attachment == null)
            {
                return;
            }

            if (message.Attachments == null)
            {
                message.Attachments = new List<Attachment>();
            }

            message.Attachments.Add(attachment);
            message.AttachmentCount++;
        }

        /// <summary>
        /// Reuses FilesManager's temporary file for this name when one exists, in which case the
        /// passed bytes are not written. Otherwise a name with any invalid file-name character
        /// returns null; for example, an id containing '&lt;' is rejected. Valid names get a
        /// temporary file that the data is written into. The result carries the name as FileName,
        /// the file's length on disk as Size, and the HtmlImageAttachment type that GetEmail looks
        /// for.
        /// </summary>
        private static FileAttachment GetHtmlImageAttachment(string fileName, byte[] data)
        {
            TemporaryFile file;

            if (!FilesManager.TryGetTemporaryFile(fileName, out file, null))
            {
                bool hasInvalidCharacters = false;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    if (fileName.Contains(c))
                    {
                        hasInvalidCharacters = true;
                        break;
                    }
                }

                if (hasInvalidCharacters)
                {
                    return null;
                }

                file = FilesManager.GetOrCreateTemporaryFile(fileName, null);

                using (FileStream stream = file.OpenFileStream(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            var info = new FileInfo(file.FullPath);

            if (info.Exists)
            {
                return new FileAttachment
                {
                    FileName = fileName,
                    Guid = Guid.NewGuid(),
                    Key = new PrimaryKey(),
                    Size = info.Length,
                    ExtendedType = "HtmlImageAttachment"
                };
            }

            return null;
        }

        /// <summary>
        /// Appends the UIDs matching an IMAP search to the given list and skips ones already
        /// present. Unlike the Get*Uids workers, it keeps negative ids.
        /// </summary>
        private void SearchUids(string query, List<int> uids)
        {
            var messages = _imap.Search(query, true);
            if (messages == null)
            {
                return;
            }

            for (int i = 0; i < messages.Count; i++)
            {
                var uid = messages.GetId(i);
                if (!uids.Contains(uid))
                {
                    uids.Add(uid);
                }
            }
        }

        /// <summary>
        /// Runs at priority 0 and reports only the error; the Seen flag is set when isRead is true
        /// and cleared otherwise.
        /// </summary>
        public EmailErrorType SetMessageReadState(string folder, int[] uids, bool isRead)
        {
            var methodArgs = new SetMessageReadDateArgs
            {
                Folder = folder,
                Uids = uids,
                IsRead = isRead
            };

            RunTask(methodArgs, SetMessageReadDate, 0);

            return methodArgs.Error;
        }

        private void SetMessageReadDate(EmailBaseArgs a)
        {
            var args = a as SetMessageReadDateArgs;
            if (args == null)
            {
                return;
            }

            EmailErrorType connectionResult = InitializeConnection().ErrorType;

            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(args.Folder);

            if (folderResult != EmailErrorType.None)
            {
                a.Error = folderResult;
                return;
            }

            MessageSet messageSet = new MessageSet()
            {
                HasUids = true
            };
            foreach (int uid in args.Uids)
            {
                messageSet.InsertId(uid);
            }

            // One SetFlags call covers the whole UID set, with 1 adding the flag and 0 removing
            // it, so there is a single result for all messages.
            if (!_imap.SetFlags(messageSet, _seenFlag, args.IsRead ? 1 : 0))
            {
                args.Error = EmailErrorType.SetSeenFlagFailed;
                return;
            }
        }

        /// <summary>
        /// Runs at priority 1. movedUids is null when nothing moved or the worker returned before
        /// trying.
        /// </summary>
        public EmailErrorType MoveMessages(int[] uids, string fromFolder, string toFolder, out int[] movedUids)
        {
            var methodArgs = new CopyMessagesArgs
            {
                Uids = uids,
                FromFolder = fromFolder,
                ToFolder = toFolder
            };

            RunTask(methodArgs, MoveMessages, 1);
            movedUids = methodArgs.MovedUids;

            return methodArgs.Error;
        }

        /// <summary>
        /// Moves messages by copying each UID to ToFolder and flagging the source copy Deleted only
        /// after a successful copy, then expunges once. A partial success returns None, and
        /// MoveMessageFailed means no copy succeeded. Null or empty uids return before connecting,
        /// with no error. ExpungeAndClose also closes the selected mailbox, which is why every
        /// mailbox worker selects again through SelectMailBox.
        /// </summary>
        private void MoveMessages(EmailBaseArgs a)
        {
            var args = a as CopyMessagesArgs;
            if (args == null)
            {
                return;
            }

            if (args.Uids == null || args.Uids.Length == 0)
            {
                return;
            }

            EmailErrorType connectionResult = InitializeConnection().ErrorType;
            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(args.FromFolder);

            if (folderResult != EmailErrorType.None)
            {
                a.Error = folderResult;
                return;
            }

            List<int> movedUids = new List<int>();

            foreach (int uid in args.Uids)
            {
                if (_imap.Copy(uid, true, args.ToFolder))
                {
                    _imap.SetFlag(uid, true, _deletedFlag, 1);
                    movedUids.Add(uid);
                }
            }

            if (movedUids.Count > 0)
            {
                _imap.ExpungeAndClose();
                args.MovedUids = movedUids.ToArray();
            }
            else
            {
                a.Error = EmailErrorType.MoveMessageFailed;
            }
        }

        /// <summary>
        /// Runs at priority 1. deletedUids lists the messages actually flagged and is null only
        /// when the worker returned before flagging.
        /// </summary>
        public EmailErrorType DeleteMessages(string folderName, int[] uids, out int[] deletedUids)
        {
            var methodArgs = new DeleteMessagesArgs
            {
                FolderName = folderName,
                Uids = uids
            };
            RunTask(methodArgs, DeleteMessages, 1);
            deletedUids = methodArgs.DeletedMessages;

            return methodArgs.Error;
        }

        /// <summary>
        /// Flags each UID Deleted and expunges only if at least one flag succeeded; otherwise the
        /// error is SetDeletedFlagFailed. DeletedMessages is set on both outcomes, as an empty
        /// array on failure.
        /// </summary>
        private void DeleteMessages(EmailBaseArgs a)
        {
            var args = a as DeleteMessagesArgs;
            if (args == null || args.Uids == null || args.Uids.Length == 0)
            {
                return;
            }

            EmailErrorType connectionResult = InitializeConnection().ErrorType;
            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            EmailErrorType folderResult = SelectMailBox(args.FolderName);

            if (folderResult != EmailErrorType.None)
            {
                a.Error = folderResult;
                return;
            }

            List<int> uids = new List<int>();
            foreach (int uid in args.Uids)
            {
                if (_imap.SetFlag(uid, true, _deletedFlag, 1))
                {
                    uids.Add(uid);
                }
            }

            if (uids.Count > 0)
            {
                _imap.ExpungeAndClose();
            }
            else
            {
                a.Error = EmailErrorType.SetDeletedFlagFailed;
            }

            args.DeletedMessages = uids.ToArray();
        }

        /// <summary>
        /// Runs at priority 3. The name is passed to CreateMailbox as given, so a nested folder
        /// needs the full path with the server's separator from GetFolderSeparator.
        /// </summary>
        public EmailErrorType CreateRootFolder(string folderName)
        {
            var methodArgs = new CreateRootFolderArgs
            {
                FolderName = folderName
            };

            RunTask(methodArgs, CreateRootFolder, 3);

            return methodArgs.Error;
        }

        /// <summary>
        /// No mailbox is selected first; a failed CreateMailbox becomes CreateRootFolderFailed.
        /// </summary>
        private void CreateRootFolder(EmailBaseArgs a)
        {
            var args = a as CreateRootFolderArgs;
            if (args == null)
            {
                return;
            }

            EmailErrorType connectionResult = InitializeConnection().ErrorType;
            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            if (!_imap.CreateMailbox(args.FolderName))
            {
                a.Error = EmailErrorType.CreateRootFolderFailed;
            }
        }

        public EmailErrorType RenameFolder(string oldName, string newName)
        {
            var methodArgs = new RenameFolderArgs
            {
                NewName = newName,
                OldName = oldName
            };

            RunTask(methodArgs, RenameFolder, 3);

            return methodArgs.Error;
        }

        /// <summary>
        /// Renames by full mailbox name. A failure is reported only as RenameFolderFailed, without
        /// Chilkat's error text.
        /// </summary>
        private void RenameFolder(EmailBaseArgs a)
        {
            var args = a as RenameFolderArgs;
            if (args == null)
            {
                return;
            }

            EmailErrorType connectionResult = InitializeConnection().ErrorType;
            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            if (!_imap.RenameMailbox(args.OldName, args.NewName))
            {
                a.Error = EmailErrorType.RenameFolderFailed;
            }
        }

        public EmailErrorType DeleteFolder(string folderName)
        {
            var methodArgs = new DeleteFolderArgs
            {
                FolderName = folderName
            };

            RunTask(methodArgs, DeleteFolder, 3);

            return methodArgs.Error;
        }

        /// <summary>
        /// Deletes the mailbox by name. A failure is reported only as DeleteFolderFailed.
        /// </summary>
        private void DeleteFolder(EmailBaseArgs a)
        {
            var args = a as DeleteFolderArgs;
            if (args == null)
            {
                return;
            }

            EmailErrorType connectionResult = InitializeConnection().ErrorType;
            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            if (!_imap.DeleteMailbox(args.FolderName))
            {
                a.Error = EmailErrorType.DeleteFolderFailed;
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Unlike InitializeSmtp, it replaces the settings unconditionally, null included. It
        /// disposes the cached MailMan so the next SendMessage builds a new one from these values.
        /// </summary>
        public void ChangeSmtpSettings(SmtpSettings settings)
        {
            _smtpSettings = settings;

            if (_smtp != null)
            {
                _smtp.Dispose();
                _smtp = null;
            }
        }

        /// <summary>
        /// Replaces the settings unconditionally, then logs out, disconnects and disposes the
        /// shared session. The next worker's InitializeConnection then creates a new Imap with its
        /// abort handler and uses the new settings.
        /// </summary>
        public void ChangeImapSettings(IMapSettings settings)
        {
            _imapSettings = settings;

            if (_imap != null)
            {
                if (_imap.IsLoggedIn())
                {
                    _imap.Logout();
                }

                if (_imap.IsConnected())
                {
                    _imap.Disconnect();
                }

                _imap.Dispose();
                _imap = null;
            }
        }

        /// <summary>
        /// Runs on the calling thread, not through the scheduler. The MailMan is configured only
        /// when first created, with a 5-second connect timeout. It uses the SMTP login only when
        /// UseAuthentication is on and AuthenticationAsIncomingMail is off; in every other case,
        /// including no authentication, it uses the IMAP login and password and throws if IMAP
        /// settings are missing.
        /// </summary>
        public EmailError SendMessage(MailMessage message)
        {
            if (_smtpSettings == null)
            {
                throw new NullReferenceException("Smtp settings are null");
            }

            _lastError = EmailErrorType.None;

            if (_smtp == null)
            {
                _smtp = new MailMan();

                if (!_smtp.UnlockComponent(_key))
                {
                    return new EmailError
                    {
                        ErrorType = EmailErrorType.ComponentLocked,
                        Text = _smtp.LastErrorText
                    };
                }

                _smtp.SmtpPort = _smtpSettings.Port;
                _smtp.SmtpHost = _smtpSettings.ServerName;
                _smtp.SmtpSsl = _smtpSettings.UseSSL;
                _smtp.ConnectTimeout = 5;
                _smtp.SmtpAuthMethod = _smtpSettings.AuthenticationType;

                if (_smtpSettings.UseAuthentication && !_smtpSettings.AuthenticationAsIncomingMail)
                {
                    _smtp.SmtpUsername = _smtpSettings.Login;
                    _smtp.SmtpPassword = GetPassword(_smtpSettings.Password);
                }
                else
                {
                    if (_imapSettings == null)
                    {
                        throw new NullReferenceException("Imap settings are null");
                    }

                    _smtp.SmtpUsername = _imapSettings.Login;
                    _smtp.SmtpPassword = GetPassword(_imapSettings.Password);
                }
            }

            // A null Email (no To or CC recipient) and a false SendEmail both lead to the
            // SendMessageFailed result below. Only an exception also sets _lastError.
            try
            {
                var email = GetEmail(message);

                bool successed = false;
                if (email != null)
                {
                    successed = _smtp.SendEmail(email);
                }

                if (successed)
                {
                    return new EmailError
                    {
                        ErrorType = EmailErrorType.None
                    };
                }
            }
            catch
            {
                _lastError = EmailErrorType.SendMessageFailed;
            }

            return new EmailError
            {
                ErrorType = EmailErrorType.SendMessageFailed,
                Text = _smtp.LastErrorText
            };
        }

        /// <summary>
        /// Converts a MailMessage to a Chilkat Email. Addresses are kept as formatted strings in
        /// Name and re-parsed with System.Net.Mail.MailAddress. With no To recipients, the CC list
        /// becomes the To list, and with neither the method returns null. HTML images whose
        /// ExtendedData is an existing file are added as related parts, and each occurrence of
        /// their FileName in the body is replaced by cid and the returned id. For example,
        /// src="logo.png" becomes src="cid:id".
        /// </summary>
        private static Email GetEmail(MailMessage message)
        {
            if (message == null)
            {
                return null;
            }

            var messagesTo = message
                .Addresses.Where(a => a.Type == MessageAddressType.To)
                .ToArray();

            var messagesCopyTo = message
                .Addresses.Where(a => a.Type == MessageAddressType.Copy)
                .ToArray();

            if (messagesTo.Length == 0)
            {
                if (messagesCopyTo.Length == 0)
                {
                    return null;
                }

                messagesTo = messagesCopyTo;
                messagesCopyTo = new MailAddress[] { };
            }

            var email = new Email();

            var address = new System.Net.Mail.MailAddress(message.From.Name);
            email.FromAddress = address.Address;
            email.FromName = address.DisplayName;

            foreach (MailAddress to in messagesTo)
            {
                address = new System.Net.Mail.MailAddress(to.Name);
                email.AddTo(address.DisplayName, address.Address);
            }

            foreach (MailAddress copy in messagesCopyTo)
            {
                address = new System.Net.Mail.MailAddress(copy.Name);
                email.AddCC(address.DisplayName, address.Address);
            }

            if (message.BodyType == MailBodyType.Html)
            {
                string body = message.Body;

                // Both attachment loops depend on AttachmentCount rather than the list itself, so
                // a list whose counter is zero is ignored.
                if (!string.IsNullOrEmpty(body) && message.AttachmentCount > 0)
                {
                    foreach (Attachment attachment in message.Attachments)
                    {
                        if (attachment is FileAttachment && attachment.ExtendedType == "HtmlImageAttachment")
                        {
                            var filePath = attachment.ExtendedData;

                            if (File.Exists(filePath))
                            {
                                var guid = email.AddRelatedFile(filePath);

                                if (!string.IsNullOrEmpty(guid))
                                {
                                    body = body.Replace(((FileAttachment)attachment).FileName, $"cid:{guid}");
                                }
                            }
                        }
                    }
                }

                email.SetHtmlBody(body);
            }
            else
            {
                email.Body = message.Body;
            }

            email.Subject = message.Subject;

            if (message.AttachmentCount > 0)
            {
                foreach (Attachment attachment in message.Attachments)
                {
                    // Regular file attachments are those with no ExtendedType, whose ExtendedData
                    // names an existing file. HTML images are excluded here because they carry the
                    // HtmlImageAttachment type.
                    if (attachment is FileAttachment && string.IsNullOrEmpty(attachment.ExtendedType))
                    {
                        var filePath = attachment.ExtendedData;

                        if (File.Exists(filePath))
                        {
                            email.AddFileAttachment(filePath);
                        }
                    }
                }
            }

            return email;
        }

        /// <summary>
        /// Runs at priority 3. uid is -1 unless the append succeeded, and a message GetEmail
        /// rejects still returns -1 with Error left at None.
        /// </summary>
        public EmailErrorType AppendMessage(string mailbox, MailMessage message, out int uid)
        {
            var methodArgs = new AppendMailArgs()
            {
                Mailbox = mailbox,
                Message = message
            };

            RunTask(methodArgs, AppendMessage, 3);
            uid = methodArgs.Result;

            return methodArgs.Error;
        }

        private void AppendMessage(EmailBaseArgs a)
        {
            var args = a as AppendMailArgs;

            if (args == null)
            {
                return;
            }

            args.Result = -1;

            EmailErrorType connectionResult = InitializeConnection().ErrorType;

            if (connectionResult != EmailErrorType.None)
            {
                a.Error = connectionResult;
                return;
            }

            var email = GetEmail(args.Message);

            if (email == null)
            {
                return;
            }

            // A missing SentDate is stored as DateTime.MinValue.
            email.LocalDate = args.Message.SentDate != null ? (DateTime)args.Message.SentDate : DateTime.MinValue;

            if (_imap.AppendMail(args.Mailbox, email))
            {
                // AppendUid is the UID the server reported for the message just appended.
                args.Result = _imap.AppendUid;
            }
            else
            {
                args.Error = EmailErrorType.AppendMessageFailed;
            }
        }

        /// <summary>
        /// Runs on the helper thread that Stop starts. Any exception is swallowed, and the event is
        /// set in every case so Stop's wait ends early.
        /// </summary>
        private void Logout(object state)
        {
            try
            {
                _imap.Logout();
                _imap.Disconnect();
            }
            catch
            {
            }

            ((ManualResetEvent)state).Set();
        }

        /// <summary>
        /// Disposes the scheduler first, so RunTask does nothing for any later call. It then logs
        /// out on a separate thread and waits up to 60000 ms (60 s), aborting the thread if it is
        /// still alive. Finally it disposes the IMAP and SMTP clients. A second call finds every
        /// field null and does nothing.
        /// </summary>
        public void Stop()
        {
            if (_scheduler != null)
            {
                _scheduler.Dispose();
                _scheduler = null;
            }

            if (_imap != null)
            {
                Thread thread = new Thread(Logout);
                ManualResetEvent closeConnectionEvent = new ManualResetEvent(false);
                thread.Start(closeConnectionEvent);
                closeConnectionEvent.WaitOne(60000);
                if (thread.IsAlive)
                {
                    thread.Abort();
                }
                closeConnectionEvent.Dispose();

                _imap.Dispose();
                _imap = null;
            }

            if (_smtp != null)
            {
                _smtp.Dispose();
                _smtp = null;
            }
        }

        /// <summary>
        /// Decrypts a stored password with the project's RC2 decryptor and reads the bytes as
        /// UTF-16 (Encoding.Unicode). Null or empty input returns an empty string without
        /// decrypting.
        /// </summary>
        private static string GetPassword(byte[] password)
        {
            if (password == null || password.Length == 0)
            {
                return string.Empty;
            }

            using (var transform = Encryption.RC2CryptoServiceProviderFactory.CreateDecryptor(""))
            {
                var decryptedPassword = transform.TransformFinalBlock(password, 0, password.Length);
                return Encoding.Unicode.GetString(decryptedPassword);
            }
        }

        /// <summary>
        /// Overload for callers that ignore pause state.
        /// </summary>
        private void RunTask(EmailBaseArgs args, Action<EmailBaseArgs> method, int priority)
        {
            bool temp;
            RunTask(args, method, priority, out temp);
        }

        /// <summary>
        /// Resets Paused and IsCancellationRequested so reused args, as in GetMessages' resume
        /// loop, start clean. It wraps args, worker and priority in a TaskItem and passes it to the
        /// scheduler's Run, and the public methods read results from args right after. Priorities
        /// in use are 0 for message fetches and read flags, 1 for move and delete, and 3 for the
        /// rest. With no scheduler, nothing runs and paused stays false.
        /// </summary>
        private void RunTask(EmailBaseArgs args, Action<EmailBaseArgs> method, int priority, out bool paused)
        {
            paused = false;
            if (_scheduler == null)
            {
                return;
            }
            args.Paused = false;
            args.IsCancellationRequested = false;
            TaskItem task = new TaskItem
            {
                Arguments = args,
                Priority = priority,
                Method = method
            };
            _scheduler.Run(task);
            paused = args.Paused;
        }

        #endregion
    }
}
