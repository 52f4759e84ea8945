/*
 * Looks up the design contexts parameter group and ends quietly if it is absent, then loads all
 * its records through a ReferenceGateway. The main record is found by
 * DesignContextsGateway.DefaultContextGuid, and a missing main record throws
 * InvalidOperationException. Every other record with ParentId 0 gets the main record's Id as its
 * parent, and all changed records are saved in one UpdateRecords call.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Устанавливает Главное окружение родителем для всех кастомных окружений конфигурации.
    /// </summary>
    public sealed class SetMainDesignContextAsParentForCustomDesignContextAction : SetupAction
    {
        public SetMainDesignContextAsParentForCustomDesignContextAction()
        {
            ActionGuid = new Guid("3AFE61FA-CDB0-4F50-AD95-58DC09CAF8A6");
            ActionComment = Texts.SetMainDesignContextAsParentForCustomDesignContextAction;
        }

        public override bool Visible => false;

        protected override void Run(DatabaseSession session)
        {
            var parameterGroup = FindDesignContextParameterGroup();
            if (parameterGroup == null)
                return;

            var gateway = new ReferenceGateway(Database, DefaultSession, parameterGroup.Key.Id);
            var referenceObjects = GetDesignContexts(gateway);

            var mainReferenceObject = referenceObjects.FirstOrDefault(o => o.Key.Guid == DesignContextsGateway.DefaultContextGuid);
            if (mainReferenceObject == null)
                throw new InvalidOperationException(Texts.MainDesignContextNotFoundError);

            // Records that already have a parent stay unchanged, and the main record itself is
            // excluded, so a second run finds nothing to update. Example: main Id 1, A with
            // ParentId 0 and B with ParentId 5 gives only A a new ParentId, 1.
            var nonMainObjects = referenceObjects
                .Where(o => o.Key.Guid != DesignContextsGateway.DefaultContextGuid && o.ParentId == 0)
                .ToArray();

            if (!nonMainObjects.Any())
                return;

            foreach (var nonMainObject in nonMainObjects)
            {
                nonMainObject.ParentId = mainReferenceObject.Key.Id;
            }

            gateway.UpdateRecords(new ReferenceDataObjectCollection(nonMainObjects), true, null);
        }

        private ParameterGroup FindDesignContextParameterGroup()
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);
            return gateway.GetParameterGroup(SystemParameterGroups.DesignContexts, false, true);
        }

        private static ReferenceDataObjectCollection GetDesignContexts(ReferenceGateway gateway)
        {
            var loadSettings = new DataLoadSettings();
            return gateway.GetReferenceData(loadSettings, -1, 0);
        }
    }
}
