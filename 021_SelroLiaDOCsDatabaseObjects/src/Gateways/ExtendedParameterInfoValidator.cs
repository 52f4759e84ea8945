/*
 * Guard methods run before parameter operations. Each one checks either the runtime type of a
 * parameter description or whether the parameter is deleted. When a check fails, it throws
 * InvalidOperationException with a message built from a resource text. The type guards' messages
 * name ExtendedParametersGateway and ParametersGateway. The deletion guards accept a parameter
 * description, a numeric id or a Guid, and ask ParameterInfoCache whether that parameter is
 * deleted.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;

    using SelroLia.DOCs.DatabaseObjects.Cache;
    using SelroLia.DOCs.Resources;
    using SelroLia.DOCs.ServerResources.Strings;

    internal static class ExtendedParameterInfoValidator
    {
        /// <summary>
        /// Passes the argument check first, then rejects any instance of ExtendedParameterInfo or a
        /// type derived from it. The message is formatted with the caption, then
        /// ExtendedParametersGateway, then ParametersGateway.
        /// </summary>
        internal static void ThrowIfExtendedParameter(Data.ParameterInfo parameterInfo)
        {
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            if (parameterInfo is Data.ExtendedParameterInfo)
            {
                String message = String.Format(
                    Texts.ErrorUseExtendedParametersGateway,
                    parameterInfo.Caption,
                    nameof(ExtendedParametersGateway),
                    nameof(ParametersGateway));

                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Rejects any AliasedParameterInfo instance, formatting the caption and both gateway names
        /// into the message.
        /// </summary>
        internal static void ThrowIfAliasedParameter(Data.ParameterInfo parameterInfo)
        {
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            if (parameterInfo is Data.AliasedParameterInfo)
            {
                String message = String.Format(
                    Texts.ErrorAliasedParameterEdit,
                    parameterInfo.Caption,
                    nameof(ExtendedParametersGateway),
                    nameof(ParametersGateway));

                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// The inverse of ThrowIfAliasedParameter: only an AliasedParameterInfo passes, and any
        /// other parameter description throws.
        /// </summary>
        internal static void ThrowIfNotAliasedParameter(Data.ParameterInfo parameterInfo)
        {
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            if (parameterInfo is Data.AliasedParameterInfo)
            {
                return;
            }

            String message = String.Format(
                Texts.ErrorIsNotAliasedParameter,
                parameterInfo.Caption,
                nameof(ExtendedParametersGateway),
                nameof(ParametersGateway));

            throw new InvalidOperationException(message);
        }

        internal static void ThrowIfNotExtendedParameter(Data.ParameterInfo parameterInfo)
        {
            // The type test runs before the argument check. A null argument fails the is test, so
            // it still reaches the check on the next line instead of returning silently.
            if (parameterInfo is Data.ExtendedParameterInfo)
            {
                // Не выбрасываем исключение
                return;
            }

            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            // The gateway names are passed in the reverse order of ThrowIfExtendedParameter:
            // ParametersGateway first, then ExtendedParametersGateway.
            String message = String.Format(
                Texts.ErrorUseParametersGateway,
                parameterInfo.Caption,
                nameof(ParametersGateway),
                nameof(ExtendedParametersGateway));

            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Deletion state is taken from ParameterInfoCache, and the caption fills the message.
        /// </summary>
        internal static void ThrowIfParameterDeleted(Data.ParameterInfo parameterInfo)
        {
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            Boolean isDeleted = ParameterInfoCache.IsParameterDeleted(parameterInfo);

            if (isDeleted)
            {
                String message = String.Format(
                    Texts.ParameterWasDeleted,
                    parameterInfo.Caption);

                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// The same deletion check keyed by numeric id. The id passes through ArgumentsValidator
        /// before the cache lookup, and the id itself fills the message.
        /// </summary>
        internal static void ThrowIfParameterDeleted(Int32 parameterId)
        {
            ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId);

            Boolean isDeleted = ParameterInfoCache.IsParameterDeleted(parameterId);

            if (isDeleted)
            {
                String message = String.Format(
                    Texts.ParameterWasDeleted,
                    parameterId);

                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// The same deletion check keyed by Guid. The Guid is checked by ArgumentsValidator before
        /// the lookup and is formatted into the message.
        /// </summary>
        internal static void ThrowIfParameterDeleted(Guid parameterGuid)
        {
            ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

            Boolean isDeleted = ParameterInfoCache.IsParameterDeleted(parameterGuid);

            if (isDeleted)
            {
                String message = String.Format(
                    Texts.ParameterWasDeleted,
                    parameterGuid);

                throw new InvalidOperationException(message);
            }
        }
    }
}
