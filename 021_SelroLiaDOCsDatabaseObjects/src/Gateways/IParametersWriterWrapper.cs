/*
 * Wraps writing parameter infos: SaveNewParameterInfo and DeleteParameterInfo act through an
 * IParametersGateway, deletion also receiving a ParameterGroup, while SetQueryValues fills a
 * FieldValuesQueryBuilder.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal interface IParametersWriterWrapper
    {
        void SaveNewParameterInfo(IParametersGateway parametersGateway, ParameterInfo parameterInfo);

        void SetQueryValues(FieldValuesQueryBuilder query, ParameterInfo parameterInfo, bool needRegenerate);

        void DeleteParameterInfo(IParametersGateway parametersGateway, ParameterGroup group, ParameterInfo parameterInfo);
    }
}
