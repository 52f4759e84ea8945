/*
 * Represents a mail rule of an account: name, active flag, type, priority, optional subject and
 * sender conditions, and a list of actions. A rule is built either from server data, keeping only
 * the actions that fit its type, or new with a fresh Guid in the active state. Changing a name,
 * flag, type, priority, condition or action marks the rule modified; ToServer writes the state
 * back to server form, and Match tests a server message against the enabled conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Mail
{
    public class MailRule : GuidDomainObject
    {
        private Guid _guid;
        /// <summary>
        /// Internal, unlike the other fields; Id and the key built in ToServer read it.
        /// </summary>
        internal int _id;
        private string _name;
        private bool _isModified;
        private bool _isActive;
        private RuleType _ruleType;
        private Account _account;
        private List<MailRuleAction> _actions;
        /// <summary>
        /// Backs PriorityIndex and is sent as the server's priority index.
        /// </summary>
        private Int32 _order;
        private bool _isDeleted;
        /// <summary>
        /// The condition values below are used by Match and ToServer only when their flag is set.
        /// </summary>
        private bool _useFromTerm;
        private bool _useSubjectTerm;
        private MailAddress _fromAddress;
        private String _subjectTerm;

        /// <summary>
        /// Copies server data with IsModified left false. A Redirect rule keeps only
        /// RedirectMailAction entries and a Sort rule only SortMailAction entries; other rule types
        /// get no actions.
        /// </summary>
        internal MailRule(Account account, Data.Mail.MailRule data)
        {
            this._account = account;
            this._id = data.Key.Id;
            this._guid = data.Key.Guid;
            this._name = data.Name;
            this._isActive = data.IsActive;
            this._ruleType = data.RuleType.ToModel();
            this._actions = new List<MailRuleAction>();
            this._order = data.PriorityIndex;

            this._useFromTerm = data.UseFromTerm;
            this._useSubjectTerm = data.UseSubjectTerm;
            _subjectTerm = data.Subject;
            if(data.FromAddress != null)
            {
                // A null server address leaves FromAddress null.
                _fromAddress = MailAddress.Convert(account.Connection, data.FromAddress);
            }
            

            if (data.Actions != null)
            {
                if (this.RuleType == RuleType.Redirect)
                {
                    foreach (var action in data.Actions.OfType<Data.Mail.RedirectMailAction>())
                    {
                        this._actions.Add(new RedirectRuleAction(this, action));
                    }
                }
                else if (this.RuleType == RuleType.Sort)
                {
                    foreach (var action in data.Actions.OfType<Data.Mail.SortMailAction>())
                    {
                        this._actions.Add(new SortRuleAction(this, action));
                    }
                }
            }
        }

        /// <summary>
        /// A new rule has Id 0, a fresh Guid, no actions and starts active; its other fields keep
        /// their defaults.
        /// </summary>
        public MailRule(Account account)
        {
            this._account = account;
            this._guid = Guid.NewGuid();
            this._actions = new List<MailRuleAction>();
            this._isActive = true;
        }

        public Account Account => this._account;

        public override int Id => _id;

        public override Guid Guid => _guid;

        /// <summary>
        /// Only assembly code can reorder rules; setting the same value does not mark the rule
        /// modified.
        /// </summary>
        public int PriorityIndex
        {
            get => this._order;
            internal set
            {
                if (_order == value)
                {
                    return;
                }
                this._order = value;
                this.SetModified();
            }
        }

        public bool IsActive
        {
            get => this._isActive;
            set
            {
                ValidateReadOnly();

                if (this._isActive != value)
                {
                    this._isActive = value;
                    this.SetModified();
                }
            }
        }

        public string Name
        {
            get => this._name;
            set
            {
                ValidateReadOnly();
                if (this._name != value)
                {
                    this._name = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Setting this flag does not mark the rule modified.
        /// </summary>
        internal bool IsDeleted { get => _isDeleted; set => _isDeleted = value; }

        public bool IsModified
        {
            get => _isModified;
            // Setting it stores the given value, so the rule can be marked clean after saving.
            internal set => _isModified = value;
        }

        public RuleType RuleType
        {
            get => this._ruleType;
            set
            {
                ValidateReadOnly();
                if (this._ruleType != value)
                {
                    this._ruleType = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Unlike IsActive, Name and RuleType, the condition setters do not call ValidateReadOnly.
        /// </summary>
        public bool UseFromTerm
        {
            get => this._useFromTerm;
            set
            {
                if (this._useFromTerm != value)
                {
                    this._useFromTerm = value;
                    this.SetModified();
                }
            }
        }

        public bool UseSubjectTerm
        {
            get => this._useSubjectTerm;
            set
            {
                if (this._useSubjectTerm != value)
                {
                    this._useSubjectTerm = value;
                    this.SetModified();
                }
            }
        }

        public MailAddress FromAddress { 
            get => this._fromAddress;
            set
            {
                if(_fromAddress!=value)
                {
                    _fromAddress = value;
                    SetModified();
                }
            }
        }

        public String Subject
        {
            get => this._subjectTerm;
            set
            {
                if (this._subjectTerm != value)
                {
                    this._subjectTerm = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Read-only view over the live list; changes go through AddAction and RemoveAction.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<MailRuleAction> Actions => this._actions.AsReadOnly();

        /// <summary>
        /// Ignores an action already in the list and, for a Redirect rule, any action that is not a
        /// RedirectRuleAction; a Sort rule accepts any action type.
        /// </summary>
        public void AddAction(MailRuleAction action)
        {
            if ((this._actions.Contains(action)) || ((this.RuleType == RuleType.Redirect) && !(action is RedirectRuleAction)))
            {
                return;
            }

            this._actions.Add(action);
            this.SetModified();
        }

        /// <summary>
        /// Marks the rule modified only when the action was actually in the list.
        /// </summary>
        public void RemoveAction(MailRuleAction action)
        {
            if (this._actions.Remove(action))
            {
                this.SetModified();
            }
        }

        private void ValidateReadOnly()
        {
        }

        private void SetModified()
        {
            this._isModified = true;
        }

        /// <summary>
        /// Updates only the name, active flag and rule type; conditions, priority, actions and the
        /// modified flag keep their current values.
        /// </summary>
        internal void Refresh(Data.Mail.MailRule data)
        {
            this._name = data.Name;
            this._isActive = data.IsActive;
            this._ruleType = data.RuleType.ToModel();
        }

        /// <summary>
        /// When the subject check is on, a non-empty rule subject must occur in the message subject
        /// (case-sensitive), and an empty rule subject matches anything. Example: rule subject
        /// 'Invoice' matches 'Re: Invoice 7' but not 'invoice' or an empty subject. When the sender
        /// check is on with an address set, its result is returned directly.
        /// </summary>
        internal bool Match(Data.Mail.MailMessage message)
        {
            if(UseSubjectTerm)
            {
                if ((!string.IsNullOrEmpty(message.Subject) && !string.IsNullOrEmpty(this.Subject) && !message.Subject.Contains(this.Subject)) ||
                    (string.IsNullOrEmpty(message.Subject) && !string.IsNullOrEmpty(this.Subject)))
                {
                    return false;
                }
            }

            if(UseFromTerm && FromAddress != null)
            {
                // Null when the message has no From record; it is passed to Convert as is.
                var fromAddress = message.Addresses.FirstOrDefault(a=>a.Type==Data.Mail.MessageAddressType.From);
                var mailAddress = MailAddress.Convert(Account.Connection, fromAddress);
                // Two e-mail addresses compare case-insensitively by address text; any other pair
                // is compared through the rule address's IComparable.
                if(this.FromAddress is EMailAddress && mailAddress is EMailAddress)
                {
                    return string.Compare(((EMailAddress)FromAddress).Address, ((EMailAddress)mailAddress).Address, true) == 0;
                }
                return ((IComparable)this.FromAddress).CompareTo(mailAddress) == 0;
            }

            return true;
        }

        /// <summary>
        /// Builds the server form of the rule, keyed by id and Guid.
        /// </summary>
        internal Data.Mail.MailRule ToServer()
        {
            Data.Mail.MailRule serverRule = new Data.Mail.MailRule();
            serverRule.Key = new Data.GuidKey(_id, _guid);
            serverRule.Name = this.Name;
            serverRule.RuleType = this.RuleType.ToServer();
            serverRule.PriorityIndex = this.PriorityIndex;
            serverRule.IsActive = this.IsActive;

            // A DOCs account rule is tied to the owner user, any other rule to the account id.
            if(Account is DOCsAccount)
            {
                serverRule.UserId = Account.OwnerId;
            }
            else
            {
                serverRule.AccountId = Account.Id;
            }

            // A condition's values are written only when its flag is set, so a disabled condition
            // leaves the server fields at their defaults.
            if(UseFromTerm)
            {
                serverRule.FromAddress = FromAddress?.ToServerAddress(Data.Mail.MessageAddressType.From);
                serverRule.UseFromTerm = true;
            }

            if (UseSubjectTerm)
            {
                serverRule.UseSubjectTerm = true;
                serverRule.Subject = this.Subject;
            }

            // Actions are converted only when there is at least one; otherwise Actions stays
            // unset.
            if (this._actions!=null && this._actions.Count > 0)
                serverRule.Actions = this._actions.Select(a => a.ToServer()).ToArray();

            return serverRule;
        }
    }
}
