/*
 * Copies a library element's variable characteristics onto a newly created object. Characteristics
 * reached through LibraryLink are filtered to the variable ones and copied through the
 * characteristic reference. Each copy is then attached to the created object through TargetLink.
 * The async and sync methods run the same steps.
 */
namespace SelroLia.DOCs.Model.References.Libraries
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Common;
    using Common.Extensions;

    using Model.Parameters;
    using Model.References.Characteristics;
    using Model.References.Links;
    using Model;
    using Model.Structure;
    using SelroLia.DOCs.References.ParameterSyncRules;

    /// <summary>
    /// LibraryLink is read on the library element and TargetLink is written on the created object.
    /// </summary>
    public record CharacteristicRuleInfo(
        ParameterGroup LibraryLink,
        ParameterGroup TargetLink,
        RelationSyncRuleReferenceObject Rule)
    {
        public async Task CreateVariableCharacteristicsAsync(
            ReferenceObject libraryElement,
            ReferenceObject createdObject,
            CharacteristicReference characteristicsReference,
            CancellationToken token)
        {
            var libraryCharacteristics = libraryElement
                .GetObjects<CharacteristicReferenceObject>(LibraryLink)
                .Where(o => o.IsVariable);

            // With no variable characteristics nothing is created, and createdObject is not put
            // into edit mode.
            if (libraryCharacteristics.IsNullOrEmpty())
            {
                return;
            }

            var createdCharacteristics =
                await characteristicsReference.CreateCharacteristicsAsync(libraryCharacteristics, token).ConfigureAwait(false);

            // Edit mode is opened only if it is not already open, so an edit the caller has
            // started is reused; nothing here ends or saves it, so the caller must.
            if (!createdObject.Changing)
            {
                await createdObject.BeginChangesAsync(false, token).ConfigureAwait(false);
            }

            // Each copy is linked in the order the reference returned them.
            createdCharacteristics.ForEach(characteristic =>
                                           {
                                               createdObject.AddLinkedObject(TargetLink, characteristic);
                                           });
        }

        /// <summary>
        /// Blocking counterpart of CreateVariableCharacteristicsAsync with the same steps but no
        /// cancellation token.
        /// </summary>
        public void CreateVariableCharacteristics(
            ReferenceObject libraryElement,
            ReferenceObject createdObject,
            CharacteristicReference characteristicsReference)
        {
            var libraryCharacteristics = libraryElement
                .GetObjects<CharacteristicReferenceObject>(LibraryLink)
                .Where(o => o.IsVariable);

            if (libraryCharacteristics.IsNullOrEmpty())
            {
                return;
            }

            var createdCharacteristics =
                characteristicsReference.CreateCharacteristics(libraryCharacteristics);

            if (!createdObject.Changing)
            {
                createdObject.BeginChanges(false);
            }

            createdCharacteristics.ForEach(characteristic =>
                                           {
                                               createdObject.AddLinkedObject(TargetLink, characteristic);
                                           });
        }
    }
}
