using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.ObjectsInstances
{
    /// <summary>
    /// Extension methods that fetch the instance objects linked to a catalogue object through the
    /// instances group's link-to-object relation. Each returns an empty array when the group has
    /// instance support switched off, so callers never get null from that case.
    /// </summary>
    public static class ReferenceObjectExtensions
    {
        /// <summary>
        /// Асинхронно получает связные объекты типа <see cref="ReferenceObjectInstance"/>.
        /// </summary>
        /// <param name="referenceObject">Объект, для которого получаются экземпляры.</param>
        /// <param name="loadParents">
        /// <see langword="true"/> — экземпляры будут возвращены с загруженными родителями;
        /// <see langword="false"/> — родители не будут загружаться.
        /// </param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <returns>Коллекция связных экземпляров.</returns>
        [NotNull]
        public static async ValueTask<IEnumerable<ReferenceObjectInstance>> GetObjectInstancesAsync(
            [NotNull] this ReferenceObject referenceObject,
            bool loadParents = false,
            CancellationToken cancellationToken = default)
        {
            // A group without instance support has no link-to-object relation to look up, so
            // return early with an empty result rather than throw.
            if (!referenceObject.Reference.ParameterGroup.SupportsObjectsInstances)
            {
                return Array.Empty<ReferenceObjectInstance>();
            }

            // A group that supports instances but has no link-to-object configured is treated as a
            // broken setup and throws, unlike the unsupported case above.
            ParameterGroup linkToObjectGroup = await referenceObject.Reference.ParameterGroup.InstancesGroupInfo.GetLinkToObjectAsync(cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException(Strings.Messages.GetObjectInstancesLinkNotFoundExceptionText);
            var relation = referenceObject.Links.ToMany[linkToObjectGroup.Guid];

            IEnumerable<ReferenceObjectInstance> result =
                await relation.GetLinkedObjectsAsync<ReferenceObjectInstance>(cancellationToken).ConfigureAwait(false);

            if (!loadParents)
            {
                return result;
            }

            // Parents are loaded into the same collection that is returned, so the caller receives
            // the instances already populated instead of a new collection.
            await relation.LinkReference.RecursiveLoadAsync(result,
                RelationLoadSettings.RecursiveLoadDirection.Parents, null, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Возвращает связные объекты типа <see cref="ReferenceObjectInstance"/>.
        /// </summary>
        /// <param name="referenceObject">Объект, для которого получаются экземпляры.</param>
        /// <param name="loadParents">
        /// <see langword="true"/> — экземпляры будут возвращены с загруженными родителями;
        /// <see langword="false"/> — родители не будут загружаться.
        /// </param>
        /// <returns>Коллекция связных экземпляров.</returns>
        [NotNull]
        public static IEnumerable<ReferenceObjectInstance> GetObjectInstances(
            [NotNull] this ReferenceObject referenceObject,
            bool loadParents = false)
        {
            // Same contract as the async overload: unsupported groups yield an empty array.
            if (!referenceObject.Reference.ParameterGroup.SupportsObjectsInstances)
            {
                return Array.Empty<ReferenceObjectInstance>();
            }

            // Throws when instances are supported but the link group is absent.
            ParameterGroup linkToObjectGroup = referenceObject.Reference.ParameterGroup.InstancesGroupInfo.LinkToObject
                ?? throw new InvalidOperationException(Strings.Messages.GetObjectInstancesLinkNotFoundExceptionText);
            var relation = referenceObject.Links.ToMany[linkToObjectGroup.Guid];

            IEnumerable<ReferenceObjectInstance> result = relation.GetLinkedObjects<ReferenceObjectInstance>();

            if (!loadParents)
            {
                return result;
            }

            // Recursive parent loading fills the returned instances in place.
            relation.LinkReference.RecursiveLoad(result, RelationLoadSettings.RecursiveLoadDirection.Parents);
            return result;
        }

        /// <summary>
        /// Возвращает связные объекты типа <see cref="ReferenceObjectInstance"/> без учета конфигурации.
        /// </summary>
        /// <param name="referenceObject">Объект, для которого получаются экземпляры.</param>
        /// <returns>Коллекция связных экземпляров.</returns>
        [NotNull]
        public static IEnumerable<ReferenceObjectInstance> GetObjectInstancesWithoutConfiguration(
            [NotNull] this ReferenceObject referenceObject)
        {
            // Unsupported groups yield an empty array here too, before any master reference is
            // touched.
            if (!referenceObject.Reference.ParameterGroup.SupportsObjectsInstances)
            {
                return Array.Empty<ReferenceObjectInstance>();
            }

            ParameterGroup linkToObjectGroup = referenceObject.Reference.ParameterGroup.InstancesGroupInfo.LinkToObject
                ?? throw new InvalidOperationException(Strings.Messages.GetObjectInstancesLinkNotFoundExceptionText);

            // Получение объекта без копирования. Была прямое обращение к объекту в ХД без учета конфигурации.
            var relation = referenceObject.Reference.ParameterGroup.InstancesGroupInfo.MasterReference
                .CreateReference()
                .Find(referenceObject.Id)
                .Links.ToMany[linkToObjectGroup.Guid];

            // Must be set before GetLinkedObjects so the load ignores configuration rules. Setting
            // it afterwards would not change the objects already fetched.
            relation.LinkReference.LoadSettings.UseConfigurationSettings = false;
            return relation.GetLinkedObjects<ReferenceObjectInstance>();
        }

        /// <summary>
        /// Возвращает связные объекты типа <see cref="ReferenceObjectInstance"/> без учета конфигурации.
        /// </summary>
        /// <param name="referenceObject">Объект, для которого получаются экземпляры.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <returns>Коллекция связных экземпляров.</returns>
        [NotNull]
        public static async ValueTask<IEnumerable<ReferenceObjectInstance>> GetObjectInstancesWithoutConfigurationAsync(
            [NotNull] this ReferenceObject referenceObject,
            CancellationToken cancellationToken = default)
        {
            // Unsupported groups return an empty array without any server round trip.
            if (!referenceObject.Reference.ParameterGroup.SupportsObjectsInstances)
            {
                return Array.Empty<ReferenceObjectInstance>();
            }

            ParameterGroup linkToObjectGroup = await referenceObject.Reference.ParameterGroup.InstancesGroupInfo
                .GetLinkToObjectAsync(cancellationToken).ConfigureAwait(false)
                   ?? throw new InvalidOperationException(Strings.Messages.GetObjectInstancesLinkNotFoundExceptionText);

            // Получение объекта без копирования. Была прямое обращение к объекту в ХД без учета конфигурации.
            var relation = (await (await (await referenceObject.Reference.ParameterGroup.InstancesGroupInfo
                .GetMasterReferenceAsync(cancellationToken).ConfigureAwait(false))
                .CreateReferenceAsync(cancellationToken).ConfigureAwait(false))
                .FindAsync(referenceObject.Id, cancellationToken).ConfigureAwait(false))
                .Links.ToMany[linkToObjectGroup.Guid];

            // Has to come before the load below, as in the synchronous version.
            relation.LinkReference.LoadSettings.UseConfigurationSettings = false;
            return await relation.GetLinkedObjectsAsync<ReferenceObjectInstance>(cancellationToken).ConfigureAwait(false);
        }
    }
}
