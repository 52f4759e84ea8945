/*
 * Base class for rule actions: it keeps the action's name and its owning rule, and changing the
 * name marks both the action and its rule as modified, so editing an action makes the rule need
 * saving. Derived types turn themselves into server form through ToServer.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Mail
{
    public abstract class MailRuleAction
    {
        private String _name;
        private bool _isModified;
        private MailRule _rule;

        public abstract Data.Mail.MailRuleAction ToServer();

        internal MailRuleAction(MailRule rule, Data.Mail.MailRuleAction data)
        {
            this._rule = rule;
            this._name = data.Name;
        }

        public MailRuleAction(MailRule rule)
        {
            this._rule = rule;
        }

        public MailRule Rule => this._rule;

        public string Name
        {
            get => this._name;
            set
            {
                if (value == this._name)
                {
                    return;
                }
                this._name = value;
                this.SetModified();
            }
        }

        public bool IsModified => this._isModified;

        protected void SetModified()
        {
            this._isModified = true;
            this._rule.IsModified = true;
        }
    }
}
