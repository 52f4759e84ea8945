/*
 * Deletes a parameter group identified by GUID while keeping reference state consistent. Run loads
 * the group and finds its master group. It deactivates the reference on the master if there is
 * one, or on the group itself otherwise, then deletes the group. Afterwards it reactivates the
 * master unless the deleted group was the master.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Queries;
using System;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteParameterGroupAction : SetupAction
    {
        private Guid _guid;

        public DeleteParameterGroupAction(Guid guid)
        {
            _guid = guid;
        }

        protected override void Run(DatabaseSession session)
        {
            // получаем полную информацию о группе параметров
            ParameterGroupsGateway parameterGroupGateway = new ParameterGroupsGateway(Database, DefaultSession);

            // A missing group ends the action without error, so running it again after the
            // deletion does nothing.
            var parameterGroup = parameterGroupGateway.GetParameterGroup(_guid, false, true);
            if (parameterGroup == null)
            {
                return;
            }
            // если деактивируем линк, необходимо проверить наличие оригинального объекта
            var originalGroup = parameterGroupGateway.GetMasterGroup(parameterGroup);
            if (originalGroup == null)
            {
                // линк поиска
                parameterGroupGateway.SetReferenceActivityStatus(parameterGroup.Key.Id, false);
            }
            else
            {
                // линк на иерархию
                parameterGroupGateway.SetReferenceActivityStatus(originalGroup.Key.Id, false);
            }
            // удаляем группу
            parameterGroupGateway.DeleteParameterGroup(parameterGroup.Key.Id, true);
            // When the master is the group just deleted, reactivation is skipped because that
            // group no longer exists.
            if (originalGroup != null && parameterGroup.Key.Id != originalGroup.Key.Id)
            {
                // проверяем, что удаляем не оригинал
                parameterGroupGateway.SetReferenceActivityStatus(originalGroup.Key.Id, true);
            }
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
