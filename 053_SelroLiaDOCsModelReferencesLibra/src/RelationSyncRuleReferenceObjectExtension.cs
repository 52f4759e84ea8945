/*
 * Pairs a sync rule with the characteristic links that its two paths refer to, giving a
 * CharacteristicRuleInfo or null.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ParameterSyncRules;

namespace SelroLia.DOCs.Model.References.Libraries
{
    public static class RelationSyncRuleReferenceObjectExtension
    {
        public static CharacteristicRuleInfo GetCharacteristicsRuleInfo(
            this RelationSyncRuleReferenceObject rule, 
            IEnumerable<ParameterGroup> libraryCharacteristicsLinks, 
            IEnumerable<ParameterGroup> targetCharacteristicsLinks)
        {
            // A null rule, or a null or empty link collection, yields null before any path is
            // read.
            if (rule is null || 
                libraryCharacteristicsLinks.IsNullOrEmpty() ||
                targetCharacteristicsLinks.IsNullOrEmpty())
            {
                return null;
            }

            // Each side takes the first link whose guid, in Guid.ToString()'s lowercase hyphenated
            // form, appears in the rule's Path or ExternalPath. A path holding no such guid leaves
            // that side null, and then the whole result is null.
            var libraryCharacteristicLink = libraryCharacteristicsLinks
                .FirstOrDefault(l => rule.Path.Value.Contains(l.Guid.ToString()));
            var targetCharacteristicLink = targetCharacteristicsLinks
                .FirstOrDefault(l => rule.ExternalPath.Value.Contains(l.Guid.ToString()));

            if (libraryCharacteristicLink is null || targetCharacteristicLink is null)
            {
                return null;
            }

            return new CharacteristicRuleInfo(libraryCharacteristicLink, targetCharacteristicLink, rule);
        }
    }
}
