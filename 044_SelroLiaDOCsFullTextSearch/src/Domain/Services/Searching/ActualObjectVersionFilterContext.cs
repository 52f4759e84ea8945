/*
 * Carries the parameter group and search target that the actual-version filter passes into its
 * query.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    internal class ActualObjectVersionFilterContext
    {
        public ActualObjectVersionFilterContext(ParameterGroup parameterGroup, SearchTargets searchTarget)
        {
            // A null group is rejected here with a NullReferenceException, so ParameterGroup is
            // never null once constructed.
            ParameterGroup = parameterGroup ?? throw new NullReferenceException(nameof(parameterGroup));
            SearchTarget = searchTarget;
        }

        public ParameterGroup ParameterGroup { get; }
        public SearchTargets SearchTarget { get; }
    }
}
