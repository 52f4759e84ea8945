using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Domain.Models;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices
{
    /// <summary>
    /// The parameters an object index maps. Two settings are equal when they hold the same
    /// parameters in any order.
    /// </summary>
    public class IndexSettings : ValueObject
    {
        public IndexSettings(ICollection<ParameterId> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            Parameters = parameters.Distinct().OrderBy(t => t).ToArray();
        }

        public ICollection<ParameterId> Parameters { get; }

        /// <summary>
        /// Settings holding these parameters without the given ones.
        /// </summary>
        public IndexSettings Exclude(IEnumerable<ParameterId> parameters)
        {
            return new IndexSettings(Parameters.Except(parameters).ToArray());
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            return Parameters;
        }
    }
}
