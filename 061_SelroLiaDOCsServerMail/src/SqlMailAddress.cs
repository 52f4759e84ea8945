/*
 * Serializable mail address with an added integer PK property.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
namespace SelroLia.DOCs.Server.Mail
{
    [Serializable]
    class SqlMailAddress : MailAddress
    {
        public int PK { get; set; }
    }
}
