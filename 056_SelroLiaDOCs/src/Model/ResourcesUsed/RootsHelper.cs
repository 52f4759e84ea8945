/*
 * Picks, from a set of reference objects, those that are not a descendant of another object in the
 * same set, using each object's Children.RecursiveLoad() to find its descendants.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Model.References;

    public static class RootsHelper
    {
        public static List<T> GetRoots<T>(this IEnumerable<T> objects) where T : ReferenceObject
        {
            // ToDictionary throws on duplicate ids.
            var objectsMap = objects.ToDictionary(x => x.SystemFields.Id);
            var inputQueue = objectsMap.Keys.ToHashSet();
            var res = inputQueue.ToHashSet();

            while (inputQueue.Count > 0)
            {
                var current = inputQueue.First();
                inputQueue.Remove(current);

                var rec = objectsMap[current].Children.RecursiveLoad();
                // Descendants also leave the queue, so their subtrees are not loaded again; for
                // example, with A, its child B and grandchild C, processing A removes B and C and
                // leaves only A.
                rec.ForEach(x => inputQueue.Remove(x.SystemFields.Id));
                rec.ForEach(x => res.Remove(x.SystemFields.Id));
            }

            return res.Select(x => objectsMap[x]).ToList();
        }
    }
}
