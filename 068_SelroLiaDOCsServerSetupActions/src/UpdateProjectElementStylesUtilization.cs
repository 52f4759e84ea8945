/*
 * Remaps stored integer codes of the utilization parameter of element styles. The parameter group
 * and the parameter are found by fixed Guids, and the action returns without changes if either is
 * missing. Two updates are then run over every record of the group: code 5 becomes 100, and code 6
 * becomes 5.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateProjectElementStylesUtilization : SetupAction
    {
        public override bool Visible => false;

        public override string ActionComment => Texts.UpdateProjectElementStylesUtilizationAction;

        /// <summary>
        /// Идентификатор группы параметров вида элемента.
        /// </summary>
        private static readonly Guid _elementStylesGroupGuid = new Guid("DDAFD37C-49E2-42CA-B0EA-BA56D32847E6");

        /// <summary>
        /// Идентификатор параметра утилизации вида элемента.
        /// </summary>
        private static readonly Guid _utilizationParameterGuid = new Guid("98BCA196-B1E4-477A-8293-5F66465CF7CA");
        
        /// <summary>
        /// Old and new codes for the two remapped list values. The first update must run before the
        /// second: if 6 were turned into 5 first, the 5→100 update would then also move those
        /// records to 100.
        /// </summary>
        private const int _useFilterListValueOld = 5;
        private const int _useFilterListValueNew = 100;
        private const int _controlPointListValueOld = 6;
        private const int _controlPointListValueNew = 5;
        
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

            ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(_elementStylesGroupGuid, parameters: true);
            
            if (parameterGroup == null)
            {
                return;
            }

            ParameterInfo utilizationParameter = parameterGroup.Parameters.Find(_utilizationParameterGuid);
            if (utilizationParameter == null)
            {
                return;
            }
            
            // A record holding 5 becomes 100 here; a record holding 6 is untouched until the next
            // update turns it into 5.
            UpdateQueryBuilder.Create(parameterGroup, Database)
                .SetFieldValue(utilizationParameter, _useFilterListValueNew)
                .WithTerm(utilizationParameter, OperationType.Equal, _useFilterListValueOld)
                .ExecuteNonQuery();
            
            UpdateQueryBuilder.Create(parameterGroup, Database)
                .SetFieldValue(utilizationParameter, _controlPointListValueNew)
                .WithTerm(utilizationParameter, OperationType.Equal, _controlPointListValueOld)
                .ExecuteNonQuery();
            
        }
    }
}
