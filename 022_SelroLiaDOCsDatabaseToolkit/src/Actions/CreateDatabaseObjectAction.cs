/*
 * Runs the setup script that creates one database object, named by an enum value, unless the
 * engine cannot auto-create it or the object already exists. The constructor asks
 * AutoCreationHelper whether the value is supported for the given engine. Run traces that
 * decision, returns early when the value is unsupported or when an existence check finds the item,
 * and otherwise hands over to the base QueryAction.
 */
using SelroLia.DOCs.Common.CustomAttributes;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Objects;
using AutoCreationHelper = SelroLia.DOCs.Database.AutoCreationHelper;
using ItemExistsQuery = SelroLia.DOCs.Database.Objects.ItemExistsQuery;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class CreateDatabaseObjectAction<TObjectEnum> : QueryAction
    {
        protected TObjectEnum _object;
        protected bool _canCreate = true;
        
        public CreateDatabaseObjectAction(TObjectEnum o, string resource, DatabaseEngine engine,
            string itemName = "", RDBMSItemType itemType = RDBMSItemType.UnknownRDBMSItem)
            : base(resource)
        {
            _object = o;
            ItemName = itemName;
            ItemType = itemType;
            // Decided once here, so every run of the same action object gets the same answer.
            _canCreate = AutoCreationHelper.Supports(o, engine);
        }

        public string ItemName { get; set; }
        public RDBMSItemType ItemType { get; set; }
        public bool CheckItemExistance { get; set; }     

        protected override string Resource
        {
            // The enum value becomes the last segment of the path; for example, base resource
            // Views and value X give Setup.Views.X.
            get { return string.Format("Setup.{0}.{1}", base.Resource, _object); }
        }

        public override string ToString()
        {
            return string.Format(Properties.Resources.Creating, _object);
        }

        public override bool Visible
        {
            get { return false; }
        }
        
        protected override void Run(DatabaseSession session)
        {
            if (ToolkitLogger.NLog.IsTraceEnabled)
            {
                var mark = _canCreate ? "[+]" : "[ ]";
                ToolkitLogger.NLog.Trace(string.Format("{0} CreateDatabaseObjectAction<{1}>({2}, {3})",
                    mark, typeof(TObjectEnum).Name, ItemName, ItemType));
            }

            if (!_canCreate)
            {
                return;
            }

            // The existence check needs a session, CheckItemExistance set, and a meaningful
            // ItemName and ItemType. With a null session the script runs without checking.
            if (session != null && CheckItemExistance && ItemExistsQuery.ItemExists(ItemName,
                    session.Database, ItemType, ""))
            {
                ToolkitLogger.NLog.Trace(" Item exists, skipped");
                return;
            }
            base.Run(session);
        }
    }
}
