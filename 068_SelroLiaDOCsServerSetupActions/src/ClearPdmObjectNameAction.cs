/*
 * Sets the Object parameter to an empty string on every row of the Nomenclature reference. The
 * update has no condition, so it touches all records. It does nothing if the Nomenclature group or
 * its Object parameter cannot be found.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources.Strings;
using System.Data;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Действие для настройки строки "Объект" справочника "Номенклатура"
    /// </summary>
    public class ClearPdmObjectNameAction : SetupAction
    {
        /// <inheritdoc />
        protected override void Run(DatabaseSession session)
        {
            var db = session.Database;
            var gateway = new ParameterGroupsGateway(db, DefaultSession);

            // The group is loaded with its parameters, which the Find call below depends on.
            var group = gateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true, true, true, true);
            if (group == null)
            {
                return;
            }

            var objectParameter = group.Parameters.Find(ImportPdmObjectAction.Fields.Object);
            if (objectParameter == null)
            {
                return;
            }

            // Writes the escaped empty string to the Object parameter's column of the group's
            // table.
            UpdateQueryBuilder
                .Create(group, db)
                .SetFieldValue(objectParameter, db.Escape(string.Empty))
                .ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => Texts.ClearPdmObjectNameAction;
    }
}
