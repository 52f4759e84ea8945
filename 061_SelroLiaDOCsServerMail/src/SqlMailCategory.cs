/*
 * Serializable mail category with added integer PK and m_PK properties and a Guid.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
namespace SelroLia.DOCs.Server.Mail
{
    [Serializable]
    internal class SqlMailCategory : MailCategory
    {
        public int m_PK { get; set; }
        public int PK { get; set; }
        public Guid Guid { get; set; }
    }
}
