/*
 * Maps data-layer parameter records onto model-layer parameter objects, choosing the class by the
 * record's runtime type. CreateUserParameterInfo binds the new object to the given parameter
 * group. CreateExtendedParameterInfo accepts only aliased or extended records and builds them
 * without a group. Both throw ArgumentNullException on null and NotSupportedException, naming the
 * type, for records they do not handle.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Structure;

namespace SelroLia.DOCs.Model.Structure
{
    internal static class ParameterInfoFactory
    {
        /// <summary>Создать информацию о пользовательском параметре.</summary>
        internal static SelroLia.DOCs.Model.Internal.Structure.UserParameterInfo CreateUserParameterInfo(
            ServerConnection connection,
            SelroLia.DOCs.Data.ParameterInfo parameter,
            ParameterGroup parameterGroup)
        {
            if (parameter == null)
            {
                throw new System.ArgumentNullException(nameof(parameter));
            }

            // Aliased records are tested first so that the extended and base checks below cannot
            // catch them and produce a less specific object.
            if (parameter is SelroLia.DOCs.Data.AliasedParameterInfo aliasedParameter)
            {
                return new SelroLia.DOCs.Model.Internal.Structure.AliasedParameterInfo(connection, aliasedParameter, parameterGroup);
            }

            if (parameter is SelroLia.DOCs.Data.ExtendedParameterInfo extendedParameter)
            {
                return new SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo(connection, extendedParameter, parameterGroup);
            }
            else if (parameter is SelroLia.DOCs.Data.GeneratedParameterInfo generatedParameter)
            {
                return new SelroLia.DOCs.Model.Internal.Structure.GeneratedParameterInfo(connection, generatedParameter, parameterGroup);
            }
            else if (parameter is SelroLia.DOCs.Data.ParameterInfo userParameter)
            {
                // The plain case is built from the record and group alone, and no connection is
                // passed to it.
                return new SelroLia.DOCs.Model.Internal.Structure.UserParameterInfo(userParameter, parameterGroup);
            }

            throw new System.NotSupportedException(parameter.GetType().FullName);
        }

        /// <summary>Создать информацию о расширенном параметре.</summary>
        internal static SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo CreateExtendedParameterInfo(
            ServerConnection connection,
            SelroLia.DOCs.Data.ParameterInfo parameter)
        {
            if (parameter == null)
            {
                throw new System.ArgumentNullException(nameof(parameter));
            }

            if (parameter is SelroLia.DOCs.Data.AliasedParameterInfo aliasedParameter)
            {
                // The cast picks the aliased constructor overload that takes an extended record,
                // and unlike the overload above no group is passed.
                return new SelroLia.DOCs.Model.Internal.Structure.AliasedParameterInfo(connection, (SelroLia.DOCs.Data.ExtendedParameterInfo)aliasedParameter);
            }
            else if (parameter is SelroLia.DOCs.Data.ExtendedParameterInfo extendedParameter)
            {
                return new SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo(connection, extendedParameter);
            }

            // Records that are neither aliased nor extended end here.
            throw new System.NotSupportedException(parameter.GetType().FullName);
        }
    }
}
