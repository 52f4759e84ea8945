/*
 * Runs a resource-based query that creates one database object, identified by an enum value,
 * during setup. Whether the object can be created on the target engine is decided once, in the
 * constructor. Run writes a trace line and then either skips with a warning, skips because the
 * item already exists, or hands over to the base query action.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateDatabaseObjectAction<TObjectEnum> : QueryAction
    {
        private readonly bool _canCreate;

        public CreateDatabaseObjectAction(TObjectEnum createdObject, string resource, DatabaseEngine engine, string itemName = "", RDBMSItemType itemType = RDBMSItemType.IsTable) 
            : base(resource, SqlValidatorMode.None)
        {
            CreatedObject = createdObject;
            ItemName = itemName;
            ItemType = itemType;

            // Decided once from the engine passed in here; Run relies on this stored result.
            _canCreate = AutoCreationHelper.Supports(createdObject, engine);
        }

        public TObjectEnum CreatedObject { get; }
        public string ItemName { get; set; }
        public RDBMSItemType ItemType { get; set; }
        public bool SkipActionIfItemExists { get; set; }
        /// <summary>
        /// The base resource name is wrapped as Setup.&lt;base&gt;.&lt;object&gt;. With a base name
        /// of Foo and an object value of Bar, the key is Setup.Foo.Bar.
        /// </summary>
        protected override string ResourceName => $"Setup.{base.ResourceName}.{CreatedObject}";

        protected override void Run(DatabaseSession session)
        {
            // The message is built only when trace logging is on, which avoids the string work
            // otherwise.
            if (DatabaseAction.ActionLogger.IsTraceEnabled)
            {
                var message = $@"{_canCreate.AsCheckable()} CreateDatabaseObjectAction<{typeof(TObjectEnum).Name}>({ItemName}, {ItemType})";
                DatabaseAction.ActionLogger.Trace(message);
            }

            // An unsupported object gets a warning and no query, and the action returns normally
            // instead of failing.
            if (!_canCreate)
            {
                var message = $"CreateDatabaseObjectAction:: Can't create object '{CreatedObject}' (Auto creation is not supported)";
                DatabaseAction.ActionLogger.Warn(message);
                return;
            }

            // The existence check runs only when SkipActionIfItemExists is set, which starts out
            // false; ItemName defaults to an empty string.
            if (SkipActionIfItemExists && ItemExistsQuery.ItemExists(ItemName, session.Database, ItemType, ""))
            {
                DatabaseAction.ActionLogger.Trace("Item '{ItemName}'(Type: {ItemType}; object: {CreatedObject}) exists, skipped", ItemName, ItemType, CreatedObject);
                return;
            }

            // Reached only when creation is supported and the item either was not found or was not
            // checked.
            base.Run(session);
        }

        public override bool Visible => false;
        public override string ActionComment => string.Format(Strings.Texts.Creating, CreatedObject);
    }
}
