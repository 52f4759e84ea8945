/*
 * Narrows a set of object versions to the ones the query handler reports as actual for a given
 * parameter group and search target. The distinct object ids go to the handler in one query, and
 * the input is then intersected with the versions the handler returns.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    internal class ActualObjectVersionFilter : IActualObjectVersionFilter
    {
        private readonly IGetActualObjectVersionQueryHandler _queryHandler;

        public ActualObjectVersionFilter(IGetActualObjectVersionQueryHandler queryHandler)
        {
            _queryHandler = queryHandler;
        }

        public ICollection<ObjectVersion> Apply(IEnumerable<ObjectVersion> objects, ActualObjectVersionFilterContext context)
        {
            // An empty input returns an empty array without querying the handler. The sequence is
            // enumerated again below, so a lazy source is evaluated more than once.
            if (!objects.Any())
            {
                return new ObjectVersion[0];
            }

            // Distinct sends each id once, even when several versions of the same object are
            // passed in.
            ObjectId[] objectIds = objects.Select(t => t.Id).Distinct().ToArray();
            ICollection<ObjectVersion> actualObjectVersions = _queryHandler.Handle(new GetActualObjectVersionQuery(objectIds, context.ParameterGroup, context.SearchTarget));
            // Intersect keeps the input order and drops duplicates. Matching uses ObjectVersion's
            // equality.
            return objects.Intersect(actualObjectVersions).ToArray();
        }
    }
}
