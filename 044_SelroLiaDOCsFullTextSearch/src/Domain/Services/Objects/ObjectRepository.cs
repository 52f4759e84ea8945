/*
 * Loads one stored version of an object through the reference gateway and turns it into ObjectData
 * with values for every indexing parameter of a parameter group. GetById builds load settings for
 * the requested version, throws ObjectNotFoundException when no record comes back, and passes the
 * record to CreateIndexingParameters. That helper pairs each indexing parameter definition with
 * the record's stored value and falls back to a default when none exists.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Extensions;
    using DatabaseObjects.Gateways;
    using Extensions;
    using Models.Objects;
    using SelroLia.DOCs.Data;
    using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;

    public class ObjectRepository : IObjectRepository
    {
        private readonly ReferenceGateway _referenceGateway;

        public ObjectRepository(ReferenceGateway referenceGateway)
        {
            _referenceGateway = referenceGateway ?? throw new ArgumentNullException(nameof(referenceGateway));
        }

        public ObjectData GetById(ObjectVersion objectVersion, ParameterGroup parameterGroup)
        {
            // Deleted records and every state are included, so the requested version is found
            // whatever its deletion status or state.
            var settings = new DataLoadSettings(parameterGroup)
            {
                Deleted = DeletedLoadSettings.Load,
                LoadVersion = objectVersion.Version,
                States = AdvancedEnumsExtensions.EnumHelper<ReferenceDataObject.States>.AllValues.ToList()
            };
            var record = _referenceGateway.GetRecord(new GuidKey(objectVersion.Id.Value), settings);
            if (record == null)
            {
                throw new ObjectNotFoundException();
            }

            return new ObjectData(record.Key.Id, record.Version, CreateIndexingParameters(parameterGroup, record),
                record.IsActualVersion, record.ClientViewId, record.ClassId);
        }

        private static IReadOnlyCollection<ObjectParameter> CreateIndexingParameters(ParameterGroup parameterGroup,
            ReferenceDataObject record)
        {
            var indexingParameters = parameterGroup.GetIndexingParameters();
            if (record.Parameters.Count == 0)
            {
                return indexingParameters.Select(t => new ObjectParameter(t, GetDefaultValue(t))).ToArray();
            }

            var result = new List<ObjectParameter>();
            foreach (var parameterDefinition in indexingParameters)
            {
                // A field with no stored value takes its default, as when the record has no values at all.
                var parameterValue = record.Parameters.Find(t => t.ParameterId == parameterDefinition.Key.Id);
                result.Add(new ObjectParameter(parameterDefinition,
                    parameterValue != null ? parameterValue.Value : GetDefaultValue(parameterDefinition)));
            }

            return result;
        }

        private static string GetDefaultValue(ParameterInfo t)
        {
            // A parameter of any non-string type yields null here even when it defines a
            // DefaultValue; only string parameters get their default.
            return ParameterTypeInfo.IsString(t.ParameterType) ? t.DefaultValue : null;
        }
    }
}
