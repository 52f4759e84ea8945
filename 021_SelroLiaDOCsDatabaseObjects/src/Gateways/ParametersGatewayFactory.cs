/*
 * Chooses between the standard ParametersGateway and ExtendedParametersGateway behind
 * IParametersGateway. The choice comes from a flag, a ParameterInfoType, or a parameter id whose
 * type is looked up in the database. The id overload resolves the type and then delegates to the
 * flag overload that takes database and session.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public static class ParametersGatewayFactory
    {
        public static IParametersGateway Create(
            bool createStandardGateway,
            Gateway gateway)
        {
            // false selects the extended gateway, true the standard one.
            if (!createStandardGateway)
                return new ExtendedParametersGateway(gateway);

            return new ParametersGateway(gateway);
        }
        
        public static IParametersGateway Create(
            bool createStandardGateway,
            DatabaseGateway database,
            ClientSessionData session)
        {
            if (!createStandardGateway)
                return new ExtendedParametersGateway(database, session);
        
            return new ParametersGateway(database, session);
        }

        public static IParametersGateway Create(
            ParameterInfoType parameterInfoType,
            DatabaseGateway database,
            ClientSessionData session)
        {
            // None is rejected; every type other than Standard gets the extended gateway.
            if (parameterInfoType == ParameterInfoType.None)
                throw Fault.Build(FaultType.UnsupportedValue);

            if (parameterInfoType == ParameterInfoType.Standard)
                return new ParametersGateway(database, session);

            return new ExtendedParametersGateway(database, session);
        }
        
        public static IParametersGateway Create(
            int parameterId,
            DatabaseGateway database,
            ClientSessionData session)
        {
            // The looked-up type becomes the flag: Standard selects ParametersGateway, and any
            // other type except None selects the extended one.
            var isStandardParameterType = ParameterInfoTypeHelper.GetParameterInfoType(database, parameterId);
            if (isStandardParameterType == ParameterInfoType.None)
                throw Fault.Build(FaultType.UnsupportedValue);

            return Create(isStandardParameterType == ParameterInfoType.Standard, database, session);
        }
    }
}
