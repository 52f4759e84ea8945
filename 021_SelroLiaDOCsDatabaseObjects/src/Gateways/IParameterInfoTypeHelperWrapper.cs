/*
 * Works out parameter field names and parameter types: names come from a DatabaseGateway plus a
 * ParameterInfo, with flags for saving a new parameter and finding a free column name, and types
 * are looked up either by int id or by GuidKey.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal interface IParameterInfoTypeHelperWrapper
    {
        string GenerateParameterInfoFieldName(DatabaseGateway database, ParameterInfo parameterInfo, bool saveNewParameter, bool findAvailableColumnName);

        string ReadParameterInfoFieldName(DatabaseGateway database, ParameterInfo parameterInfo);

        ParameterInfoType GetParameterInfoType(DatabaseGateway database, int id);

        ParameterInfoType GetParameterInfoType(Gateway parametersGateway, GuidKey key);
    }
}
