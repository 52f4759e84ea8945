/*
 * Converts one batch of data-layer mail messages into model messages bound to a folder. It then
 * loads recipients, copy recipients and senders if the settings ask for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class MessageConverter : LoaderConverter<List<SelroLia.DOCs.Data.Mail.MailMessage>, SelroLia.DOCs.Model.Mail.MailMessage>
	{
		private readonly Account _account;
		private readonly MailFolder _folder;

		public MessageConverter(
			Account account,
			MessageLoadSettings settings = null,
			MailFolder folder = null,
			CancellationToken token = default) : base(token)
		{
			_account = account;
			Settings = settings;
			_folder = folder;
		}

		internal MessageLoadSettings Settings { get; }

		protected override List<SelroLia.DOCs.Model.Mail.MailMessage> Convert(List<SelroLia.DOCs.Data.Mail.MailMessage> part)
		{
			var result = new List<SelroLia.DOCs.Model.Mail.MailMessage>(part.Count);

			foreach (var item in part)
			{
				// A folder passed to the constructor is used for every item; otherwise the account
				// is searched by the item's FolderId, outside the try.
				var folder = _folder ?? _account.Folders.Find(item.FolderId);

				// An item with no folder, or one whose construction throws, is dropped, so the
				// result can be shorter than the batch.
				try
				{
					if (folder != null)
					{
						result.Add(new SelroLia.DOCs.Model.Mail.MailMessage(folder, item));
					}
				}
				catch (Exception)
				{
				}
			}

			// With null settings nothing more is loaded; each enabled option makes its own pass
			// over all built messages.
			if (Settings != null)
			{
				if (Settings.LoadToUsers)
				{
					result.ForEach(x => x.LoadToUsers());
				}

				if (Settings.LoadCopyUsers)
				{
					result.ForEach(x => x.LoadCopyToUsers());
				}

				if (Settings.LoadFromUser)
				{
					result.ForEach(x => x.LoadFrom());
				}
			}

			return result;
		}
	}
}
