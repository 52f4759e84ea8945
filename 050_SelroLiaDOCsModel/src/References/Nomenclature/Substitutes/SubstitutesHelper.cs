/*
 * Replaces a nomenclature hierarchy link with the links a substitute object builds under the same
 * parent and amount. Each new link is tagged with the original link's Id.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
    public class SubstitutesHelper
    {
        public static List<NomenclatureHierarchyLink> Replace(
            NomenclatureHierarchyLink sourceLink, 
            NomenclatureSubstituteReferenceObject replacement)
        {

            // The source link is deleted first, yet its ParentObject, Amount and Id are still read
            // below.
            sourceLink.DeleteInternal();

            var replacementLinks = replacement.CreateReplacement(
                sourceLink.ParentObject,
                sourceLink.Amount)
                .Select(newLink =>
                {
                    newLink.OriginalLinkId = sourceLink.Id;
                    newLink.EndChanges();

                    return newLink;
                });

            // Select is lazy; ToList forces it, so each new link gets OriginalLinkId and
            // EndChanges once, here, before the list is returned.
            return replacementLinks
                .ToList();
        }
    }
}
