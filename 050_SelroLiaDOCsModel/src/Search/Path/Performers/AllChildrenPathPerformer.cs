/*
 * Collects every descendant of a reference object as the result of an "all children" path step.
 * When the object's reference uses a complex hierarchy, two depth-first walks over the hierarchy
 * links run in turn: the first counts the distinct links and the second fills a list sized to that
 * count. Both walks share one visited set of link Ids, so each link is taken once. Any other
 * reference hands the work to the children collection's recursive load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class AllChildrenPathPerformer : PathPerformer
    {
        public AllChildrenPathPerformer(PathPerformerSettings settings) : base(settings) { }

        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType() =>
            (typeof(DesktopObject[]), null);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType() =>
            (typeof(DesktopObject), null);

        public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            // Complex hierarchies return ComplexHierarchyLink objects rather than child objects,
            // so the caller also gets each link's own data.
            if (referenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
            {
                int capacity = 0;
                var checkedHierarchy = new HashSet<int>(capacity);
                FillCapacity(referenceObject, ref capacity, checkedHierarchy);

                // The set filled by the counting pass must be emptied, or FillComplex would treat
                // every link as already seen and return an empty list.
                checkedHierarchy.Clear();

                var result = new List<ComplexHierarchyLink>(capacity);
                FillComplex(referenceObject, result, checkedHierarchy);
                return result;
            }
            return referenceObject.Children.RecursiveLoad();
        }

        public static void FillCapacity(ReferenceObject referenceObject, ref int capacity, HashSet<int> checkedHierarchy)
        {
            // The walk is pre-order: a link is followed at once by all links beneath its child.
            // For example, with P → A(1), B(2) and A's child → C(3), the count is 3 and the list
            // is A, C, B.
            foreach (var link in referenceObject.Children.GetHierarchyLinks())
            {
                // HashSet.Add returns false for an Id already seen, so a link reachable from
                // several parents, or through a cycle, is counted and recursed into only once.
                if (checkedHierarchy.Add(link.Id))
                {
                    capacity++;
                    if (link.ChildObject.HasChildren)
                    {
                        FillCapacity(link.ChildObject, ref capacity, checkedHierarchy);
                    }
                }
            }
        }

        public static void FillComplex(ReferenceObject referenceObject, List<ComplexHierarchyLink> result, HashSet<int> checkedHierarchy)
        {
            foreach (var link in referenceObject.Children.GetHierarchyLinks())
            {
                if (checkedHierarchy.Add(link.Id))
                {
                    result.Add(link);
                    if (link.ChildObject.HasChildren)
                    {
                        FillComplex(link.ChildObject, result, checkedHierarchy);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first element of the full collection is returned, or null when there are no
        /// children.
        /// </summary>
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null) =>
            ((IReadOnlyList<DesktopObject>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();
    }
}
