/*
 * Holds transport times between production units, keyed by a (source unit id, recipient unit id)
 * pair. Initialize collects the ids of the given units and all their ancestors, then loads the
 * interoperational time records whose source and recipient units are among those ids. GetDistance
 * walks up both units' parent chains and returns the shortest stored time over every ancestor
 * pair. If no pair is stored, it returns zero. Initialize must run before GetDistance, or every
 * distance is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.InteroperationalTime;

namespace SelroLia.DOCs.Model.Scheduling
{
    /// <summary>
    /// Keys are sorted by PairComparer, first by source id and then by recipient id.
    /// </summary>
    public class UnitsDistances : SortedList<KeyValuePair<int, int>, TimeSpan>
    {
        public UnitsDistances() : base(new PairComparer())
        {
        }

        public void Initialize(IEnumerable<ProductionUnit> units)
        {
            SortedSet<int> unitIdList = new SortedSet<int>();
            foreach (ProductionUnit unit in units)
            {
                // Climbs from each unit through Parent until the parent is missing or is not a
                // ProductionUnit. Times recorded at any ancestor level can then be loaded.
                for (ProductionUnit unitParent = unit; unitParent != null; unitParent = unitParent.Parent as ProductionUnit)
                {
                    unitIdList.Add(unitParent.SystemFields.Id);
                }
            }

            InteroperationalTimeReference interopTimeRef = new InteroperationalTimeReference();
            Search.Filter interopTimeFilter = new Search.Filter(interopTimeRef.ParameterGroup.ReferenceInfo);
            var sourceUnitRel = interopTimeRef.ParameterGroup.OneToOneLinks.Find(InteroperationalTimeReferenceObject.RelationKeys.SourceUnit);
            var recipientUnitRel = interopTimeRef.ParameterGroup.OneToOneLinks.Find(InteroperationalTimeReferenceObject.RelationKeys.RecipienUnit);
            var sourceUnitIdPar = sourceUnitRel.SlaveGroup[Structure.SystemParameterType.ObjectId];
            var recipientUnitIdPar = recipientUnitRel.SlaveGroup[Structure.SystemParameterType.ObjectId];
            // The source and recipient unit ids are each checked against the collected id set
            // through their own link.
            interopTimeFilter.Terms.AddTerm(sourceUnitIdPar, Search.ComparisonOperator.IsOneOf, unitIdList, sourceUnitRel);
            interopTimeFilter.Terms.AddTerm(recipientUnitIdPar, Search.ComparisonOperator.IsOneOf, unitIdList, recipientUnitRel);

            // Only transport-time records are used; other record types returned by the search are
            // skipped.
            foreach (TransportTimeReferenceObject item in interopTimeRef.Find(interopTimeFilter, null).OfType<TransportTimeReferenceObject>())
            {
                KeyValuePair<int, int> pair = new KeyValuePair<int, int>(item.SourceUnit.SystemFields.Id, item.RecipienUnit.SystemFields.Id);
                // When several records share a pair, the first one found keeps its duration and
                // later ones are ignored.
                if (!Keys.Contains(pair))
                    Add(pair, item.Duration);
            }
        }

        private List<int> GetAllUnitParents(ProductionUnit unit)
        {
            List<int> result = new List<int>();
            // The list starts with the unit itself, followed by its ancestors in order up the
            // tree.
            for (ProductionUnit unitParent = unit; unitParent != null; unitParent = unitParent.Parent as ProductionUnit)
            {
                result.Add(unitParent.SystemFields.Id);
            }
            return result;
        }

        public TimeSpan GetDistance(ProductionUnit source, ProductionUnit recipient)
        {
            TimeSpan? duration = null;

            List<int> srcParents = GetAllUnitParents(source);
            List<int> recipParents = GetAllUnitParents(recipient);
            // Example: source A has parent S and recipient B has parent R, so pairs (A,B), (A,R),
            // (S,B) and (S,R) are tried. With (S,R)=2h and (A,R)=1h stored, the result is 1h.
            foreach (int srcUnitId in srcParents)
            {
                foreach (int recipUnitId in recipParents)
                {
                    TimeSpan span;
                    if (!TryGetValue(new KeyValuePair<int, int>(srcUnitId, recipUnitId), out span))
                        continue;

                    if (!duration.HasValue || duration.Value > span)
                        duration = span;
                }
            }

            // Zero is returned when no ancestor pair has a stored time.
            return duration ?? TimeSpan.Zero;
        }

        private class PairComparer : IComparer<KeyValuePair<int, int>>
        {
            public int Compare(KeyValuePair<int, int> x, KeyValuePair<int, int> y)
            {
                if (x.Key == y.Key)
                    return x.Value - y.Value;
                return x.Key - y.Key;
            }
        }
    }
}
