/*
 * Mail folder as the scheduler sees it: a GUID and an id, its mail items (the filter defaults to
 * null), its name, folder object and icon.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
    public interface IMailFolder
    {
        Guid Guid { get; }

        int GetId();

        IEnumerable<MailItem> GetMailItems(Filter filter = null);

        string GetFolderName();

        MailItemFolder GetMailItemFolder();

        IconImage GetIcon();
    }
}
