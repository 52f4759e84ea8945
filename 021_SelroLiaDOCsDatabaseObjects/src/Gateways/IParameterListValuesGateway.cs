/*
 * Saves, deletes and reads list values of parameters: one SaveListValues takes a whole collection
 * and can reload afterwards, the other takes updated values with an import context; deletion goes
 * by parameter id and reading fills many parameters at once.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Database;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public interface IParameterListValuesGateway
    {
        void SaveListValues(ParameterInfo parameter, ParameterListValueCollection values, bool reloadValues);

        void SaveListValues(ParameterInfo parameter, IEnumerable<UpdatedParameterListValue> values, IImportContext importContext);

        void DeleteListValues(int parameterId);

        void ReadListValues(IEnumerable<ParameterInfo> parameters);
    }
}
