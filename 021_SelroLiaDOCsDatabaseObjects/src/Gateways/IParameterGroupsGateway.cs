/*
 * Loads a parameter group by id and checks save access for it; loading signatures and logging a
 * missing group stay on unless the caller passes false, while parameter descriptions must be asked
 * for explicitly.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public interface IParameterGroupsGateway
    {
        ParameterGroup GetParameterGroup(Int32 id, Boolean loadParameterDescriptions, Boolean loadSignatures = true, Boolean logIfNotFound = true);

        void CheckSaveParameterGroupAccess(ParameterGroup group, AccessCommandId commandId);
    }
}
