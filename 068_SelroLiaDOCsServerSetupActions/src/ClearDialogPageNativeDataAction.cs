using System.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Действие обновления информации о работе с экземплярами
    /// </summary>
	internal sealed class ClearDialogPageNativeDataAction : SetupAction
	{
        /// <summary>
        /// Конструктор
        /// </summary>
        public ClearDialogPageNativeDataAction()
		{
            // Fixed identifier of this action; changing it makes it count as a different, not yet
            // run, action.
            ActionGuid = new System.Guid("{5AB5C483-82A8-4396-92C9-D328B4F1D8D1}");
        }

        /// <summary>
        /// Определяет, следует ли отображать действие
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => Texts.UpdateInstancesInfoAction;

        /// <inheritdoc/>
        protected override void Run(DatabaseSession session)
		{
            // The update has no condition, so every dialog page row gets empty native data and
            // the has-native-data flag zero, not only stale ones.
            UpdateQueryBuilder query = UpdateQueryBuilder.Create(SystemTables.DialogPages, session.Database);
            query.SetFieldValue(DialogPages.NativeData, query.Escape(string.Empty));
            query.SetFieldValue(DialogPages.HasNativeData, 0);
            query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }
	}
}
