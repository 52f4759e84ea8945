/*
 * Turns the items of one mail folder or task folder into calendar appointments.
 * GetAppointmentsCore resolves the folder on first use through UpdateFolder. It then asks the
 * folder for items that match a date-range filter combined with the user Filter, and yields a
 * MailAppointment for each item whose GlobalId has not been seen before. The set of seen ids is
 * shared across queries until ResetCache replaces it. CreateDescription writes the account,
 * folder, filter and mail-field names into a description, and CopyFrom copies the same state into
 * the instance that CreateInstance builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Logic;
using SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters.Extensions;
using SelroLia.DOCs.Model.Scheduler.Xml;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Scheduler
{
    public class CalendarMailFolderSetting : CalendarCategorySettingsWithParameters
    {
        /// <summary>
        /// Set only by UpdateFolder; until Refresh or the first appointment query it is null, so
        /// GetName returns just the prefix and ": ".
        /// </summary>
        string _name; 
        Account _account;
        Guid _folderGuid;
        IMailFolder _mailFolder;
        private IconImage _iconImage;
        /// <summary>
        /// GlobalIds of items already considered. It persists across GetAppointmentsCore calls, so
        /// an item found for one range is not returned again for an overlapping range until
        /// ResetCache.
        /// </summary>
        private HashSet<int> _loadedObjects = new HashSet<int>();
        public CalendarMailFolderSetting(ICalculateParameterValue parameterValueCalculator) : base(parameterValueCalculator)
        {
        }
        public CalendarMailFolderSetting(ICalculateParameterValue parameterValueCalculator, CalendarCategory category) : base(parameterValueCalculator, category)
        {
        }
        public override string GetName()
        {
            return Texts.TasksAndMailText +": " + _name;
        }
        public IconImage GetIcon()
        {
            return _iconImage;
        }
        public Guid FolderGuid
        {
            get
            {
                return _folderGuid;
            }
            set
            {
                _folderGuid = value;
            }
        }
        public override void Refresh()
        {
            // When the guid is unchanged, CreateMailFolder returns the current folder object, so
            // only the name and icon are read again.
            UpdateFolder(_folderGuid);
        }
        public Guid AccountGuid { get; set; }
        public bool IsTaskFolder { get; set; }
        public Account GetAccount()
        {
            // The result is cached only when an account is found. A null Connection or no matching
            // Guid stores null, so the lookup runs again on the next call.
            return _account ?? (_account = Connection?.Mail.Accounts.FirstOrDefault(acc => acc.Guid == AccountGuid));
        }
        public Filter Filter { get; set; }
        public override void ResetCache()
        {
            base.ResetCache();
            // CopyFrom never copies this set, so each instance keeps its own record of loaded
            // items.
            _loadedObjects = new HashSet<int>();
        }
        public override CalendarSettingDescription CreateDescription()
        {
            var description = base.CreateDescription();

            description.Type = GetType().Name;
            description.AccountGuid = AccountGuid;
            description.MailFolderGuid = FolderGuid;
            description.IsTaskFolder = IsTaskFolder;

            if (Filter != null)
            {
                description.Filter = Filter.Serialize();
            }

            // Parameters that give no mail field leave their description entries unset.
            var startTimeParameter = StartTimeParameter.AsMailField<DateTime>();
            var endTimeParameter = EndTimeParameter.AsMailField<DateTime>();
            var headerParameter = HeaderParameter.AsMailField<string>();
            var commentParameter = CommentParameter.AsMailField<string>();
            var allDayParameter = AllDayParameter.AsMailField<bool>();

            if (startTimeParameter != null)
            {
                description.StartTimeParameter = startTimeParameter.Name;
            }

            if (endTimeParameter != null)
            {
                description.EndTimeParameter = endTimeParameter.Name;
            }

            if (headerParameter != null)
            {
                description.HeaderParameter = headerParameter.Name;
            }

            if (commentParameter != null)
            {
                description.CommentParameter = commentParameter.Name;
            }

            if (allDayParameter != null)
            {
                description.AllDayParameter = allDayParameter.Name;
            }

            return description;
        }
        protected override CalendarCategorySettingBase CreateInstance()
        {
            return new CalendarMailFolderSetting(ParameterValueCalculator, Category);
        }
        protected override void CopyFrom(CalendarCategorySettingBase other)
        {
            base.CopyFrom(other);

            if (other is CalendarMailFolderSetting calendarSetting)
            {
                _account = calendarSetting._account;
                AccountGuid = calendarSetting.AccountGuid;
                _folderGuid = calendarSetting._folderGuid;
                IsTaskFolder = calendarSetting.IsTaskFolder;
                // The Filter is cloned so that edits on the copy do not reach the source. The
                // account, folder, name and icon references are assigned directly.
                Filter = calendarSetting.Filter?.Clone();
                _mailFolder = calendarSetting._mailFolder;
                _name = calendarSetting._name;
                _iconImage = calendarSetting._iconImage;
            }
        }
        protected override IEnumerable<ICalendarAppointment> GetAppointmentsCore(DateTime? start, DateTime? end, CancellationToken cancellationToken)
        {
            // An empty guid means no folder is chosen, and the query yields nothing.
            if (FolderGuid == Guid.Empty)
            {
                yield break;
            }

            if (_mailFolder == null)
            {
                UpdateFolder(FolderGuid);
            }

            using (var filter = GetCurrentFilter(start, end))
            using (var items = _mailFolder.GetMailItems(filter).GetEnumerator())
            {
                while (items.MoveNext())
                {
                    var message = items.Current;
                    // Cancellation is checked after each item is fetched. It ends the enumeration
                    // without throwing, and the appointments already yielded stay valid.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // The id is recorded before Filter.Match runs. An item the filter rejects is
                    // therefore skipped on later queries too, until ResetCache.
                    if (_loadedObjects.Add(message.GlobalId))
                    {
                        // The user Filter is also part of the query built by GetCurrentFilter.
                        // Here it is checked again, in memory, on each returned item.
                        if (Filter == null || Filter.Match(message, null))
                        {
                            yield return new MailAppointment(message, _mailFolder.GetId(), this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an overlap test: the item's end is at or after the range start, and its start is
        /// at or before the range end. An item that ends before start is therefore excluded. The
        /// method returns null when no term was added, for example when both bounds are null.
        /// </summary>
        private Filter GetCurrentFilter(DateTime? start = null, DateTime? end = null)
        {
            var startTimeParameter = StartTimeParameter.AsMailField<DateTime>();
            var endTimeParameter = EndTimeParameter.AsMailField<DateTime>();
            var filter = new Filter();

            if (start.HasValue && endTimeParameter != null)
            {
                if (endTimeParameter.Nullable)
                {
                    // The group is joined to the other terms with And, and its second term is
                    // joined with Or. A nullable end field passes when it is empty or not earlier
                    // than start.
                    var tg = filter.Terms.AddGroup(LogicalOperator.And);

                    tg.Add(new MailTerm(endTimeParameter, ComparisonOperator.IsNull));

                    tg.Add(new MailTerm(endTimeParameter, ComparisonOperator.GreaterThanOrEqual, start)
                    {
                        LogicalOperator = LogicalOperator.Or
                    });
                }
                else
                {
                    filter.Terms.Add(new MailTerm(endTimeParameter, ComparisonOperator.GreaterThanOrEqual, start));
                }
            }

            if (end.HasValue && startTimeParameter != null)
            {
                if (startTimeParameter.Nullable)
                {
                    var tg = filter.Terms.AddGroup(LogicalOperator.And);

                    tg.Add(new MailTerm(startTimeParameter, ComparisonOperator.IsNull));

                    tg.Add(new MailTerm(startTimeParameter, ComparisonOperator.LessThanOrEqual, end)
                    {
                        LogicalOperator = LogicalOperator.Or
                    });
                }
                else
                {
                    filter.Terms.Add(new MailTerm(startTimeParameter, ComparisonOperator.LessThanOrEqual, end));
                }
            }

            if (Filter != null && Filter.Terms.Count > 0)
            {
                // The user Filter's variables and terms are cloned into an And group. The combined
                // filter, which the caller disposes, then shares no terms with the stored Filter.
                var groupItem = filter.Terms.AddGroup(LogicalOperator.And);
                foreach (var variable in Filter.Variables)
                {
                    groupItem.Filter.Variables.Add(variable.Clone());
                }

                foreach (var child in Filter.Terms)
                {
                    groupItem.Add(child.Clone());
                }
            }

            return filter.Terms.Count > 0 ? filter : null;
        }

        private IMailFolder CreateMailFolder(Guid folderGuid)
        {
            // The existing folder is reused when it already has this guid.
            if (_mailFolder?.Guid == folderGuid)
            {
                return _mailFolder;
            }

            var account = GetAccount();

            // A task folder falls back to the DOCs account when no account matches AccountGuid. A
            // mail folder receives the account even when it is null.
            return IsTaskFolder
                ? (IMailFolder)new TaskSettingFolder(Connection, folderGuid, account ?? Connection.Mail.DOCsAccount)
                : new MailSettingFolder(Connection, folderGuid, account);
        }

        /// <summary>
        /// Guid, folder, name and icon are updated together so that GetName and GetIcon always
        /// describe the folder being queried.
        /// </summary>
        private void UpdateFolder(Guid folderGuid)
        {
            _folderGuid = folderGuid;
            _mailFolder = CreateMailFolder(folderGuid);
            _name = _mailFolder.GetFolderName();
            _iconImage = _mailFolder.GetIcon();
        }
    }
}
