/*
 * Builds a copy of object data that keeps only the indexing parameters whose id equals the Guid
 * key of one of the given parameter definitions. Id, version, checkout state and class id are
 * carried over unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    public static class ObjectDataExtension
    {
        public static ObjectData FilterParametersBy(this ObjectData objectData, ICollection<ParameterInfo> parameterDefenitions)
        {
            ObjectParameter[] filteredParameters = FilterParameters(objectData.IndexingParameters, parameterDefenitions);
            return new ObjectData(objectData.Id, objectData.Version, filteredParameters, objectData.IsCheckedOut, objectData.ClassId);
        }

        private static ObjectParameter[] FilterParameters(IReadOnlyCollection<ObjectParameter> parameters, ICollection<ParameterInfo> parameterDefenitions)
        {
            // Each parameter is compared with every definition, so the cost is parameters times
            // definitions. An empty definition list yields no parameters, and the original order
            // is kept.
            return parameters
                .Where(t => parameterDefenitions.Any(d => d.Key.Guid == t.Id.Value))
                .ToArray();
        }
    }
}
