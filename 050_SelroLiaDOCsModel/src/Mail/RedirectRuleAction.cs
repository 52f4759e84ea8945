/*
 * Redirect action of a mail rule, holding target addresses plus subject and text templates.
 * Loading from server data converts each address through the rule account's connection and drops
 * any address that does not convert. ToServer writes the name and templates back, and adds each
 * target address with the Redirect address type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Mail
{
    public class RedirectRuleAction : MailRuleAction
    {
        private String _textTemplate;
        private List<MailAddress> _to;
        private String _subjectTemplate;

        internal RedirectRuleAction(MailRule rule, Data.Mail.RedirectMailAction data) : base(rule, data)
        {
            this._textTemplate = data.TextTemplate;
            this._subjectTemplate = data.SubjectTemplate;

            this._to = new List<MailAddress>();
            if (data.Addresses != null)
            {
                foreach (var address in data.Addresses)
                {
                    var convAddress = MailAddress.Convert(rule.Account.Connection, address);
                    if(convAddress != null)
                        this._to.Add(convAddress);
                }
            }
        }

        public RedirectRuleAction(MailRule rule) : base(rule)
        {
            this._to = new List<MailAddress>();
        }

        /// <summary>
        /// The list itself is returned, so adding or removing addresses through it does not mark
        /// the action or the rule as modified.
        /// </summary>
        public List<MailAddress> To => this._to;

        public String TextTemplate
        {
            get => this._textTemplate;
            set
            {
            }
        }

        public String SubjectTemplate
        {
            get => this._subjectTemplate;
            set
            {
            }
        }

        public override Data.Mail.MailRuleAction ToServer()
        {
            Data.Mail.RedirectMailAction serverAction = new Data.Mail.RedirectMailAction();
            serverAction.Name = this.Name;

            serverAction.SubjectTemplate = this.SubjectTemplate;
            serverAction.TextTemplate = this.TextTemplate;

            // Addresses stays unset on the server action when there are no targets.
            if(To!=null && To.Count > 0)
            {
                serverAction.Addresses = new Data.Mail.MailAddressCollection();
                foreach (var address in this.To)
                {
                    serverAction.Addresses.Add(address.ToServerAddress(Data.Mail.MessageAddressType.Redirect));
                }
            }

            return serverAction;
        }
    }
}
