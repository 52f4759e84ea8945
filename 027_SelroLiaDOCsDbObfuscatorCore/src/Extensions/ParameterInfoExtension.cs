/*
 * Decides whether one parameter takes part in masking under the given settings. Exclusion by key
 * or by type wins first. An explicit inclusion by key comes next. Otherwise a fixed set of checks
 * on the parameter's flags, type and edit mode decides.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DbObfuscatorCore.Extensions
{
    public static class ParameterInfoExtension
    {
        public static Boolean CanObfuscate(this ParameterInfo parameter, DdoSettings setting)
        {
            if (setting is null)
                throw new ArgumentNullException(nameof(setting));

            if (setting.ExcludedParameters?.Contains(parameter.Key.Guid) == true)
                return false;

            if (setting.ExcludeParameterTypes?.Contains(parameter.ParameterType) == true)
                return false;

            // An explicit inclusion skips every structural check below, so even an encrypted or
            // calculated parameter is masked, provided its type is not excluded.
            if (setting.ObfuscateParameters?.Contains(parameter.Key.Guid) == true)
                return true;

            // Every condition must hold: no encryption, certificate, calculation or list, and a
            // type that has a masking function; a user's (not system) parameter whose value is
            // stored (any edit type but Calculated).
            if (parameter.Encrypted == false &&
                parameter.IsExtended == false &&
                parameter.IsVirtual == false && 
                parameter.CertificateGuid == Guid.Empty &&
                parameter.CalculationType == ParameterCalculationType.None &&
                parameter.ListType == ParameterValueListType.None &&
                Consts.SupportedParameterTypes.Contains(parameter.ParameterType) &&
                Consts.ObfuscateFunctions.ContainsKey(parameter.ParameterType) &&
                parameter.SystemType.OneOf(SystemObjectType.NotSystem) &&
                parameter.EditType.OneOf(ParameterEditType.ChangeFromUIDenied, ParameterEditType.ChangeFromUIAllowed, ParameterEditType.AnyChangeDenied, ParameterEditType.ChangeFromGridAllowed, ParameterEditType.ChangeFromGridDenied))
                    return true;

            return false;
        }
    }
}
