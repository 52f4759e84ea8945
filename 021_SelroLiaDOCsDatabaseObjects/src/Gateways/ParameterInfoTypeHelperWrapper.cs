/*
 * Exposes four of the static ParameterInfoTypeHelper methods through
 * IParameterInfoTypeHelperWrapper on one shared instance, so code written against the interface
 * can reach them. Each method passes its arguments through unchanged and returns the helper's
 * result.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal class ParameterInfoTypeHelperWrapper : IParameterInfoTypeHelperWrapper
    {
        /// <summary>
        /// The instance is created once in the static initializer, and Instance always returns this
        /// same object.
        /// </summary>
        private static readonly ParameterInfoTypeHelperWrapper _instance = new ParameterInfoTypeHelperWrapper();
        public static ParameterInfoTypeHelperWrapper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The private constructor leaves Instance as the only way code outside the class can
        /// obtain this type.
        /// </summary>
        private ParameterInfoTypeHelperWrapper()
        {
            
        }

        public string GenerateParameterInfoFieldName(DatabaseGateway database, ParameterInfo parameterInfo, bool saveNewParameter, bool findAvailableColumnName)
        {
            return ParameterInfoTypeHelper.GenerateParameterInfoFieldName(database, parameterInfo, saveNewParameter, findAvailableColumnName);
        }

        public ParameterInfoType GetParameterInfoType(DatabaseGateway database, int id)
        {
            return ParameterInfoTypeHelper.GetParameterInfoType(database, id);
        }

        public ParameterInfoType GetParameterInfoType(Gateway parametersGateway, GuidKey key)
        {
	        return ParameterInfoTypeHelper.GetParameterInfoType(parametersGateway, key);
        }

        public string ReadParameterInfoFieldName(DatabaseGateway database, ParameterInfo parameterInfo)
        {
            return ParameterInfoTypeHelper.ReadParameterInfoFieldName(database, parameterInfo);
        }
    }
}
