/*
 * Builds the Parameter subtype that matches a parameter id's category, using only
 * ParameterInfoCache. Standard and system ids get a plain Parameter that carries the certificate
 * Guid. Cached generated and extended infos give GeneratedParameter and ExtendedParameter, each
 * taking the Guid from the cached key.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal class ParametersFactory
	{
		public static Parameter Create(int parameterId, object value, System.Guid certificateGuid = default(System.Guid))
		{
			if (ParameterInfoCache.IsStandardOrSystemParameter(parameterId))
			{
				return new Parameter(parameterId, value, certificateGuid);
			}

			// The certificate Guid is passed only to the plain Parameter; the generated and
			// extended variants do not receive it.
			if (ParameterInfoCache.Find(parameterId) is GeneratedParameterInfo calculatedParameterInfo)
			{
				return new GeneratedParameter(parameterId, calculatedParameterInfo.Key.Guid, value);
			}

            if (ParameterInfoCache.Find(parameterId) is ExtendedParameterInfo extendedParameterInfo)
            {
                return new ExtendedParameter(parameterId, extendedParameterInfo.Key.Guid, value);
            }

			// An id in none of these cached categories throws; there is no database fallback here.
			throw new InvalidOperationException($"Parameter not found: {parameterId}");
		}
	}
}
