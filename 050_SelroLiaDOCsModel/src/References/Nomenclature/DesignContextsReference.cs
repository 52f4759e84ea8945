/*
 * Provides the reference of design contexts: a nested factory builds it and its class tree from a
 * parameter group, and it creates a DesignContextObject for any class of type DesignContextsType.
 * Lookups find contexts by name, pick the main context among the loaded objects, and find default
 * contexts for a user through the IsDefaultForUser parameter. Those default searches first match
 * the user's own Guid and then the Guids of the user's parent groups loaded recursively. Each
 * synchronous lookup has an async twin with the same steps, and new objects may not be created at
 * the reference root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Resources = SelroLia.DOCs.Resources;
    /// <summary>
    /// Справочник контекстов проекта.
    /// </summary>
    public class DesignContextsReference : SpecialReference<DesignContextObject>
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can build the factory; both methods
        /// simply wrap the given master group.
        /// </summary>
        public class Factory : SpecialReferenceFactory<DesignContextsReference, DesignContextsTypes>
        {
            internal Factory()
            {
            }

            public override DesignContextsReference CreateReference(ParameterGroup masterGroup)
            {
                return new DesignContextsReference(masterGroup);
            }

            public override DesignContextsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new DesignContextsTypes(masterGroup);
            }
        }

        /// <summary>
        /// Picks the first context with IsMain from Objects.AsList, or null if none; unlike
        /// GetMainContextAsync it does not call LoadAsync first.
        /// </summary>
        public DesignContextObject MainContext =>
            Objects.AsList.FirstOrDefault((DesignContextObject ctx) => ctx.IsMain);

        public async ValueTask<DesignContextObject> GetMainContextAsync(CancellationToken token = default)
        {
            // Loads only when the state is something other than Loaded, so repeated calls reuse
            // the loaded list.
            if (Objects.State != LoadState.Loaded)
            {
                await Objects.LoadAsync(token).ConfigureAwait(false);
            }

            return Objects.AsList.FirstOrDefault((DesignContextObject ctx) => ctx.IsMain);
        }

        public sealed override DesignContextObject Find(string name)
        {
            // Matches on the Name field found in the parameter group's parameters.
            return FindOne(ParameterGroup.Parameters.Find(DesignContextObject.FieldKeys.Name), name);
        }

        public override ValueTask<DesignContextObject> FindAsync(string name, CancellationToken token = default)
        {
            return FindOneAsync(ParameterGroup.Parameters.Find(DesignContextObject.FieldKeys.Name), name, token);
        }

        [CanBeNull]
        public DesignContextObject FindDefaultDesignContext()
        {
            // Uses the user of the connection's client view.
            return FindDefaultDesignContext(Connection.ClientView.GetUser());
        }

        [CanBeNull]
        public DesignContextObject FindDefaultDesignContext(User user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // A context marked default for the user personally wins over any group default.
            var itemUser = FindOne(IsDefaultForUserParameterInfo, user.Guid);
            if (itemUser != null)
            {
                return itemUser;
            }

            // Parents are loaded recursively, so defaults set on groups anywhere above the user
            // count, and FindOne with IsOneOf returns a single match among them.
            var parents = user.Parents.RecursiveLoad();
            if (parents != null && parents.Count > 0)
            {
                return FindOne(IsDefaultForUserParameterInfo, ComparisonOperator.IsOneOf, parents.Select(p => p.Guid));
            }

            // Null when neither the user nor any of the user's groups has a default context.
            return default;
        }

        [CanBeNull]
        public async ValueTask<DesignContextObject> FindDefaultDesignContextAsync(CancellationToken token = default)
        {
            // Resolves the current user asynchronously before delegating to the overload taking a
            // User.
            var clientView = await Connection.GetClientViewAsync(token).ConfigureAwait(false);
            var user = await clientView.GetUserAsync(token).ConfigureAwait(false);

            return await FindDefaultDesignContextAsync(user, token).ConfigureAwait(false);
        }

        [CanBeNull]
        public async ValueTask<DesignContextObject> FindDefaultDesignContextAsync(User user, CancellationToken token = default)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            var selfDefaultDesignContext = await FindOneAsync(IsDefaultForUserParameterInfo, user.Guid, token).ConfigureAwait(false);
            if (selfDefaultDesignContext != null)
            {
                return selfDefaultDesignContext;
            }

            var userGroups = await user.Parents.RecursiveLoadAsync(token).ConfigureAwait(false);
            if (userGroups != null && userGroups.Count > 0)
            {
                return await FindOneAsync(IsDefaultForUserParameterInfo, ComparisonOperator.IsOneOf,
                    userGroups.Select(p => p.Guid), token).ConfigureAwait(false);
            }

            return default;
        }

        [NotNull]
        public List<DesignContextObject> FindDefaultDesignContexts()
        {
            return FindDefaultDesignContexts(Connection.ClientView.GetUser());
        }

        [NotNull]
        public List<DesignContextObject> FindDefaultDesignContexts(User user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // Unlike FindDefaultDesignContext, this collects every match instead of stopping at
            // the user's own default.
            var selfDefaultDesignContexts = Find(IsDefaultForUserParameterInfo, user.Guid);

            var userGroups = user.Parents.RecursiveLoad();
            if (userGroups == null || userGroups.Count <= 0)
            {
                // Without groups only the user's own defaults are returned; OfType keeps only
                // DesignContextObject items.
                return selfDefaultDesignContexts.OfType<DesignContextObject>().ToList();
            }

            var userGroupDefaultDesignContexts = Find(
                IsDefaultForUserParameterInfo,
                ComparisonOperator.IsOneOf,
                userGroups.Select(p => p.Guid));

            // The user's own defaults come first, then group defaults; a context found by both
            // searches appears twice.
            var result = new List<DesignContextObject>();
            result.AddRange(selfDefaultDesignContexts.OfType<DesignContextObject>());
            result.AddRange(userGroupDefaultDesignContexts.OfType<DesignContextObject>());

            return result;
        }

        [NotNull]
        public async ValueTask<List<DesignContextObject>> FindDefaultDesignContextsAsync(CancellationToken token = default)
        {
            var clientView = await Connection.GetClientViewAsync(token).ConfigureAwait(false);
            var user = await clientView.GetUserAsync(token).ConfigureAwait(false);

            return await FindDefaultDesignContextsAsync(user, token).ConfigureAwait(false);
        }

        [NotNull]
        public async ValueTask<List<DesignContextObject>> FindDefaultDesignContextsAsync(User user, CancellationToken token = default)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // Same order of steps as the synchronous FindDefaultDesignContexts, awaiting each
            // search.
            var selfDefaultDesignContexts = await FindAsync(IsDefaultForUserParameterInfo, user.Guid, token).ConfigureAwait(false);

            var userGroups = await user.Parents.RecursiveLoadAsync(token).ConfigureAwait(false);
            if (userGroups == null || userGroups.Count <= 0)
            {
                return selfDefaultDesignContexts.OfType<DesignContextObject>().ToList();
            }

            var userGroupDefaultDesignContexts = await FindAsync(
                IsDefaultForUserParameterInfo,
                ComparisonOperator.IsOneOf,
                userGroups.Select(p => p.Guid), token).ConfigureAwait(false);

            var result = new List<DesignContextObject>();
            result.AddRange(selfDefaultDesignContexts.OfType<DesignContextObject>());
            result.AddRange(userGroupDefaultDesignContexts.OfType<DesignContextObject>());

            return result;
        }

        public DesignContextsReference(ServerConnection connection) : base(connection, SystemParameterGroups.DesignContexts)
        {
        }

        private DesignContextsReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public DesignContextsTypes Classes => (DesignContextsTypes)base.Classes;

        public static readonly Guid DefaultContextGuid = new Guid("7E7308D6-6D66-4EEF-BEF5-A1EBC8B4B247");

        /// <summary>
        /// Информация о параметре 'Состав проекта по умолчанию'.
        /// </summary>
        public ParameterInfo IsDefaultForUserParameterInfo
        {
            get
            {
                // Read from the parameter group by the IsDefaultForUser key on each access; every
                // default-context search filters on this parameter.
                return ParameterGroup[DesignContextObject.FieldKeys.IsDefaultForUser];
            }
        }

        protected override DesignContextObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Classes of any other type yield null, so no object is created for them.
            var designContextsType = classObject as DesignContextsType;
            if (designContextsType == null)
                return null;

            var unused = designContextsType.IsDesignContext;

            return new DesignContextObject(this);
        }

        protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
        {
            // Base validation runs first, and its failure is returned before the root rule is
            // checked.
            if (!base.ValidateNewReferenceObject(prototype, parentObject, classObject, throwOnError, parentObjectExists))
                return false;

            // A null parent means creation at the reference root, which is forbidden: throwOnError
            // decides between throwing InvalidOperationException and returning false.
            if (parentObject == null)
            {
                if (throwOnError)
                    throw new InvalidOperationException(Resources.Strings.Messages.ForbiddenToCreateDesignContextObjectOnReferenceRoot);

                return false;
            }

            return true;
        }
    }
}
