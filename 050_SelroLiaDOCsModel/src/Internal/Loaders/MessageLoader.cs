/*
 * Loads mail messages for an account, optionally limited to one folder, and returns them as model
 * objects. The synchronous and asynchronous paths run the same steps: build server reader settings
 * from the caller's load settings, request messages from the mail server, and let a converter read
 * the response. If anything was read, they return the converted list and refresh the folder
 * counters under the unpaged rule. `CreateSettings` is virtual, so subclasses can change the
 * request that both paths send.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class MessageLoader
    {
        private readonly Account _account;
        private readonly MailFolder _folder;

        /// <summary>
        /// A null folder means no folder id is sent and folder counters are never touched.
        /// </summary>
        public MessageLoader(Account account, MailFolder folder = null)
        {
            _account = account;
            _folder = folder;
        }

        public List<MailMessage> Load(MessageLoadSettings settings)
        {
            // The converter and the reader are disposed only when the method returns, after
            // `GetObjects` has run.
            using var converter = new MessageConverter(_account, settings, _folder);
            var callContext = new ModelCallContext(ConnectionTimeouts.Load);

            using ResponseReader<List<SelroLia.DOCs.Data.Mail.MailMessage>> reader = _account.Connection.MailServer.GetMessages(CreateSettings(settings), callContext);

            // Returning here when nothing was read leaves the folder counters unchanged, even for
            // an unpaged load from offset zero.
            if (converter.Read(reader) == 0)
                return new List<MailMessage>();

            var result = converter.GetObjects();
            // Counters are only refreshed for an unpaged load that starts at the first message, so a
            // page never overwrites them with its own partial size.
            if (settings.Startindex == 0 && settings.Count <= 0 && _folder != null)
            {
                _folder.MessageCount = result.Count;
                _folder.UnreadMessageCount = result.Count(m => !m.IsRead);
            }

            return result;
        }

        public async ValueTask<List<MailMessage>> LoadAsync(MessageLoadSettings settings, CancellationToken token)
        {
            using var converter = new MessageConverter(_account, settings, _folder);
            // The token goes into the call context so the server request can be cancelled. The
            // `ConfigureAwait(false)` below means the rest may continue without the caller's
            // context.
            var callContext = new ModelCallContext(ConnectionTimeouts.Load, token);

            using ResponseReader<List<SelroLia.DOCs.Data.Mail.MailMessage>> reader = await _account.Connection.MailServer.GetMessagesAsync(CreateSettings(settings), callContext).ConfigureAwait(false);

            if (converter.Read(reader) == 0)
                return new List<MailMessage>();

            var result = converter.GetObjects();
            // Same rule as the synchronous path: only an unpaged load from offset zero updates the
            // folder's message and unread counts.
            if (settings.Startindex == 0 && settings.Count <= 0 && _folder != null)
            {
                _folder.MessageCount = result.Count;
                _folder.UnreadMessageCount = result.Count(m => !m.IsRead);
            }

            return result;
        }

        protected virtual SelroLia.DOCs.Data.Mail.MessageReaderSettings CreateSettings(MessageLoadSettings settings)
        {
            // `LoadMessageCount` is true only for a paged load from the start. For example, Count
            // 20 with Startindex 0 gives true, while Count 0 gives false. A null filter stays
            // null.
            SelroLia.DOCs.Data.Mail.MessageReaderSettings readerSettings = new()
            {
                Count = settings.Count,
                Offset = settings.Startindex,
                LoadMessageCount = settings.Count > 0 && settings.Startindex == 0,
                Object = settings.ObjectKey,
                UserId = _account.OwnerId,
                Filter = settings.Filter?.ToLoadSettingsFilter(null),
            };

            // Without a folder, `FolderId` keeps its default value.
            if (_folder != null)
                readerSettings.FolderId = _folder.Id;

            return readerSettings;
        }
    }
}
