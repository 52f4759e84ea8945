/*
 * Manages extended parameters through a server connection: it lists them, attaches them to a
 * parameter group or to one class object within a group, detaches them, and reads their alias
 * links. Operations that change links check their arguments, call `_connection.Server`, and wrap
 * the server reply with `ParameterInfoFactory` or `ExtendedParameterReferenceLinksList`. They then
 * update the `OneToOneParameters` collections of the group and class object, so the local model
 * follows what the server now holds. Each synchronous method has an async twin with the same
 * steps, awaiting the server with `ConfigureAwait(false)`. Two static helpers remove a group's
 * alias parameters after a detach.
 */
namespace SelroLia.DOCs.Model.Structure.ExtendedParameters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Internal.Structure;
    using SelroLia.DOCs.Resources;
    using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
    using Strings = SelroLia.DOCs.Resources.Strings;

    public class ExtendedParametersManager
    {
        /// <summary>
        /// Shared by every method: each server call goes through it, and each `ParameterInfo` the
        /// factory creates is bound to it.
        /// </summary>
        private readonly ServerConnection _connection;

        internal ExtendedParametersManager(
            ServerConnection connection)
        {
            // A null connection is rejected here, so the other methods dereference `_connection`
            // without checking.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public IReadOnlyCollection<ParameterInfo> GetExtendedParameters()
        {
            // `ToArray` runs the factory once per server item now; without it, each enumeration of
            // the returned collection would build new `ParameterInfo` objects.
            return _connection
                .Server
                .ReadExtendedParameters(null)
                .Select(x => ParameterInfoFactory.CreateExtendedParameterInfo(_connection, x))
                .ToArray();
        }

        public async ValueTask<IReadOnlyCollection<ParameterInfo>> GetExtendedParametersAsync(CancellationToken token = default)
        {
            return (await _connection.Server.ReadExtendedParametersAsync(token).ConfigureAwait(false))
                .Select(x => ParameterInfoFactory.CreateExtendedParameterInfo(_connection, x))
                .ToArray();
        }

        /// <summary>
        /// Passes a null class object, so only the group's collection receives the new parameter.
        /// </summary>
        public ParameterInfo AttachExtendedParameterToParameterGroup(ParameterInfo parameter, ParameterGroup group)
            => AttachExtendedParameterToParameterGroup(parameter, group, null);
        public ValueTask<ParameterInfo> AttachExtendedParameterToParameterGroupAsync(ParameterInfo parameter, ParameterGroup group, CancellationToken token = default)
            => AttachExtendedParameterToParameterGroupAsync(parameter, group, null, token);

        /// <summary>
        /// Attaches the parameter to the whole group, using class id 0; a non-null `classObject` is
        /// only updated locally.
        /// </summary>
        public ParameterInfo AttachExtendedParameterToParameterGroup(ParameterInfo parameter, ParameterGroup group, ClassObject classObject)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            // The cast to `ExtendedParameterInfo` in the next check depends on the parameter
            // having passed this validator.
            ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

            // Rejects the call only when both hold: the group already lists the parameter id, and
            // the parameter has a link with an empty alias for this group and class id 0. A
            // parameter the group holds only through class-specific links is allowed through.
            if (group.OneToOneParameters.Contains(parameter.Id) && ((ExtendedParameterInfo)parameter).Aliases.ContainsAlias(string.Empty, group.Id, 0))
            {
                throw new ArgumentException(string.Format(Strings.Texts.GroupContatinsParameterException, parameter));
            }

            // Class id 0 makes the link group-wide rather than tied to one class object.
            var serverParameter = _connection.Server.AttachExtendedParameterToGroup(parameter.Id, group.Id, 0, null);
            // The new object comes from the server's reply and is a different object from the
            // `parameter` argument; callers should use the returned value.
            var createdParameter = ParameterInfoFactory.CreateUserParameterInfo(_connection, serverParameter, group);

            classObject?.OneToOneParameters.Add(createdParameter);

            // Once the group-wide link exists, any link in this group that has a non-zero class id
            // and no alias is detached on the server. This reads the caller's `parameter.Aliases`,
            // not a fresh list from the server.
            foreach (ExtendedParameterReferenceLink alias in parameter.Aliases.Where(alias => alias.GroupId == group.Id && alias.ClassId != 0 && string.IsNullOrEmpty(alias.Alias)))
            {
                _connection.Server.DetachExtendedParameterFromGroup(parameter.Id, group.Id, alias.ClassId, null);
            }

            // The group's collection is updated only after the server attach and the detach loop
            // have returned.
            group.OneToOneParameters.Add(createdParameter);
            return createdParameter;
        }

        /// <summary>
        /// Same steps as the synchronous overload; only the attach call is awaited.
        /// </summary>
        public async ValueTask<ParameterInfo> AttachExtendedParameterToParameterGroupAsync(ParameterInfo parameter, ParameterGroup group, ClassObject classObject, CancellationToken token = default)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

            if (group.OneToOneParameters.Contains(parameter.Id) && ((ExtendedParameterInfo)parameter).Aliases.ContainsAlias(string.Empty, group.Id, 0))
            {
                throw new ArgumentException(string.Format(Strings.Texts.GroupContatinsParameterException, parameter));
            }

            var serverParameter = await _connection.Server.AttachExtendedParameterToGroupAsync(parameter.Id, group.Id, 0, token).ConfigureAwait(false);
            var createdParameter = ParameterInfoFactory.CreateUserParameterInfo(_connection, serverParameter, group);

            classObject?.OneToOneParameters.Add(createdParameter);

            foreach (ExtendedParameterReferenceLink alias in parameter.Aliases.Where(alias => alias.GroupId == group.Id && alias.ClassId != 0 && string.IsNullOrEmpty(alias.Alias)))
            {
                _connection.Server.DetachExtendedParameterFromGroup(parameter.Id, group.Id, alias.ClassId, null);
            }

            group.OneToOneParameters.Add(createdParameter);
            return createdParameter;
        }

        /// <summary>
        /// Links the parameter to one class object inside the group; both local collections then
        /// receive the created parameter.
        /// </summary>
        public ParameterInfo AttachExtendedParameterToClassObject(ParameterInfo parameter, ParameterGroup group, ClassObject classObject)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            if (classObject == null)
            {
                throw new ArgumentNullException(nameof(classObject));
            }

            ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

            // The duplicate check here uses the parameter's Guid against the class object, whereas
            // the group-level attach checks the group by Id.
            if (classObject.OneToOneParameters.Contains(parameter.Guid))
            {
                throw new ArgumentException(string.Format(Strings.Texts.GroupContatinsParameterException, parameter));
            }

            // Passing `classObject.Id` instead of 0 scopes the server link to that class object.
            var serverParameter = _connection.Server.AttachExtendedParameterToGroup(parameter.Id, group.Id, classObject.Id, null);
            var createdParameter = ParameterInfoFactory.CreateUserParameterInfo(_connection, serverParameter, group);

            classObject.OneToOneParameters.Add(createdParameter);
            group.OneToOneParameters.Add(createdParameter);

            return createdParameter;
        }

        /// <summary>
        /// Async twin of the class-object attach, with the same checks and update order.
        /// </summary>
        public async ValueTask<ParameterInfo> AttachExtendedParameterToClassObjectAsync(ParameterInfo parameter, ParameterGroup group, ClassObject classObject, CancellationToken token = default)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            if (classObject == null)
            {
                throw new ArgumentNullException(nameof(classObject));
            }

            ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

            if (classObject.OneToOneParameters.Contains(parameter.Guid))
            {
                throw new ArgumentException(string.Format(Strings.Texts.GroupContatinsParameterException, parameter));
            }

            var serverParameter = await _connection.Server.AttachExtendedParameterToGroupAsync(parameter.Id, group.Id, classObject.Id, token).ConfigureAwait(false);
            var createdParameter = ParameterInfoFactory.CreateUserParameterInfo(_connection, serverParameter, group);

            classObject.OneToOneParameters.Add(createdParameter);
            group.OneToOneParameters.Add(createdParameter);

            return createdParameter;
        }

        /// <summary>
        /// Returns false without touching local state if the server refuses the detach. Otherwise
        /// it returns true only when both local collections actually contained and removed the
        /// parameter.
        /// </summary>
        public bool DetachExtendedParameterFromParameterGroup(ParameterInfo parameter, ParameterGroup group, ClassObject classObject)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            if (classObject == null)
            {
                throw new ArgumentNullException(nameof(classObject));
            }

            ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

            var classId = classObject.Id;
            var aliases = parameter.Aliases;
            // Chooses which link to remove. For example, with class id 5 and no empty-alias link
            // for (group, 5), classId becomes 0 and the group-wide link is detached instead.
            if (!aliases.ContainsAlias(string.Empty, group.Id, classId))
            {
                classId = 0;
            }

            if (!_connection.Server.DetachExtendedParameterFromGroup(parameter.Id, group.Id, classId, null))
            {
                return false;
            }

            // Uses the same classId that was sent to the server, so only the local alias
            // parameters of the link just removed are dropped.
            RemoveAliasesFromParameterGroupAndClass(group, classId, aliases);

            // The non-short-circuit `&` makes both `Remove` calls run even when the first returns
            // false.
            return classObject.OneToOneParameters.Remove(parameter) & group.OneToOneParameters.Remove(parameter);
        }

        /// <summary>
        /// Async twin of the detach: the same class-id fallback, and the same result rules.
        /// </summary>
        public async ValueTask<bool> DetachExtendedParameterFromParameterGroupAsync(ParameterInfo parameter, ParameterGroup group, ClassObject classObject, CancellationToken token = default)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            if (classObject == null)
            {
                throw new ArgumentNullException(nameof(classObject));
            }

            ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

            var classObjectId = classObject.Id;
            var aliases = parameter.Aliases;
            if (!aliases.ContainsAlias(string.Empty, group.Id, classObjectId))
            {
                classObjectId = 0;
            }

            if (!await _connection.Server.DetachExtendedParameterFromGroupAsync(parameter.Id, group.Id, classObjectId, token).ConfigureAwait(false))
            {
                return false;
            }

            RemoveAliasesFromParameterGroupAndClass(group, classObjectId, aliases);

            return classObject.OneToOneParameters.Remove(parameter) & group.OneToOneParameters.Remove(parameter);
        }

        /// <summary>
        /// Asks the server for the current links rather than returning the parameter's cached
        /// `Aliases`.
        /// </summary>
        public ExtendedParameterReferenceLinksList GetExtendedParameterInfoAliases(ParameterInfo extendedParameter)
        {
            ParameterInfoValidator.ThrowIfNotExtendedParameter(extendedParameter);

            var serverValue = _connection.Server.GetExtendedParameterInfo(extendedParameter.Id, null);
            return new ExtendedParameterReferenceLinksList(_connection, serverValue);
        }

        public async ValueTask<ExtendedParameterReferenceLinksList> GetExtendedParameterInfoAliasesAsync(ParameterInfo extendedParameter, CancellationToken token = default)
        {
            ParameterInfoValidator.ThrowIfNotExtendedParameter(extendedParameter);

            var serverValue = await _connection.Server.GetExtendedParameterInfoAsync(extendedParameter.Id, token).ConfigureAwait(false);
            return new ExtendedParameterReferenceLinksList(_connection, serverValue);
        }

        /// <summary>
        /// Removes from the group every alias parameter linked to it, whatever class id the link
        /// has.
        /// </summary>
        internal static void RemoveAliasesFromParameterGroup(ParameterGroup group, ExtendedParameterReferenceLinksList aliases)
        {
            foreach (var alias in aliases.FindAliases(group.Id))
            {
                group.RemoveAliasParameter(alias.Id);
            }
        }

        /// <summary>
        /// Narrower than the helper above: only links matching both the group id and the given
        /// class id are removed; class id 0 selects the group-wide links.
        /// </summary>
        internal static void RemoveAliasesFromParameterGroupAndClass(ParameterGroup group, int classObjectId, ExtendedParameterReferenceLinksList aliases)
        {
            foreach (var alias in aliases.FindAliases(group.Id, classObjectId))
            {
                group.RemoveAliasParameter(alias.Id);
            }
        }
    }
}
