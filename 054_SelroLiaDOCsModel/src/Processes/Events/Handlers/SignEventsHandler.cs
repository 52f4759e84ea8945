/*
 * Implements the enter and exit handlers for the Sign process state, which put signatures on the
 * reference objects of the active action. Enter raises the plain enter event, then turns each
 * signature entry of the state into pending signatures keyed by reference object. For each entry
 * it takes the reference, class, signature type and link path from runtime parameter values when
 * they are set, and from the entry's stored settings otherwise. Only after every entry succeeds
 * are the pending signatures written to the objects, by replacing, adding or updating existing
 * ones as the state's settings require, and then the state begins its exit. Exit updates process
 * data, raises the exit event and, unless that event reports failure, applies changes and follows
 * the transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Notifications;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Signatures;

using static SelroLia.DOCs.Model.Processes.Events.Handlers.EventHandlerHelper;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Класс обработчика событий этапа "Подпись".
    /// В отличии от "классической" обработки иерархия объектов не используется (сортограмма).
    /// </summary>
    internal sealed class SignEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        #region Private constants

        /// <summary>
        /// Handler names passed to Register together with the Sign state key.
        /// </summary>
        private const string _enterEventHandlerName = "\"Sign\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Sign\" state \"Exit\" event handler";

        #endregion

        #region ProcessEventHandlerProviderItem

        /// <summary>
        /// Зарегистрировать обработчики этих событий.
        /// </summary>
        protected override void RegisterDelegates()
        {
            // Both handlers are bound to the Sign state type key: Enter receives StateContextData
            // and Exit receives ExitStateContextData.
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Sign);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Sign);
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        /// Вход в этап.
        /// </summary>
        /// <param name="context">Контекст события.</param>
        /// <param name="data">Данные для этапа.</param>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();

            // If the plain enter event reports failure, the state stays entered: no signatures are
            // collected and ExitBegin is not reached.
            if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context, false, true)))
                return;

            var sign = (SignObject)data.State;
            var objects = data.ActiveAction.GetData().GetReferenceObjects();
            // Pending signatures per object, filled by ProcessSign and written only after the
            // loop, so an entry that fails leaves every object unchanged by this handler.
            var references = new Dictionary<ReferenceObject, List<SignatureData>>();

            foreach (var signature in sign.Signs)
            {
                // ProcessSign returns null on success and an exception only when signing over a
                // link path fails.
                var result = ProcessSign(context, data, signature, objects, references);

                if (result != null)
                {
                    // The exceptions manager may handle the error for this state; if it does not,
                    // the error is thrown. Either way Enter stops here, so the pending signatures
                    // are discarded and the state does not begin its exit.
                    if (!EventsManager.Exceptions.Throw(data, result))
                        throw result;

                    return;
                }

            }
            // The flag defaults to true when no value is set, which keeps existing signatures.
            var saveExistSign = context.GetValue(sign, SignObject.Fields.SaveExistSigns, true);
            if (!saveExistSign)
            {
                // Only objects that received at least one pending signature have their signatures
                // cleared; other objects keep theirs.
                foreach (var reference in references.Keys)
                {
                    reference.Signatures.Clear(false);
                }
                SetSign(references);
            }
            else
                switch (sign.SignUpdateMode)
                {
                    // ByDefault adds every pending signature, while UpdateDate and UpdateSignature
                    // reuse a matching existing signature where there is one.
                    case SignUpdateModes.ByDefault:
                        SetSign(references);
                        break;
                    case SignUpdateModes.UpdateDate:
                        UpdateSignDate(references);
                        break;
                    case SignUpdateModes.UpdateSignature:
                        UpdateSign(references);
                        break;
                    default:
                        // Any other mode fails the Enter call before the exit begins.
                        throw new NotSupportedException(AdvancedEnumsExtensions.EnumToString(sign.SignUpdateMode));
                }

            // The exit begins only after all pending signatures have been written.
            context.ExitBegin(data);
        }

        /// <summary>
        /// Adds every pending signature to its object in queue order; a user queued twice for the
        /// same object produces two SetSignature calls.
        /// </summary>
        private static void SetSign(Dictionary<ReferenceObject, List<SignatureData>> objectSignatures)
        {
            foreach (var references in objectSignatures)
                foreach (var signatureData in references.Value)
                    references.Key.SetSignature(signatureData.User, signatureData.Signature, signatureData.Resolution, false);
        }

        private static void UpdateSignDate(Dictionary<ReferenceObject, List<SignatureData>> objectSignatures)
        {
            foreach (var references in objectSignatures)
                foreach (var signData in references.Value)
                {
                    // A match is an actual, non-inactive signature with the same user and
                    // signature type. Only the first match is refreshed, and if there is no match
                    // a new signature is set. Example: user 5 queued with type A, where user 5
                    // already has an actual type A signature, gets that signature's date updated
                    // instead of a second signature.
                    var newsign = references.Key.Signatures.FirstOrDefault(s => s.Actual && s.SourceSignature.State != SelroLia.DOCs.Data.SignatureState.Inactive
                                                                        &&
                                                                        s.UserId == signData.User.Id &&
                                                                          s.SignatureObjectType == signData.Signature
                                                                          );
                    if (newsign == null)
                        references.Key.SetSignature(signData.User, signData.Signature, signData.Resolution, false);
                    else
                        newsign.UpdateDate();
                }
        }
        /// <summary>
        /// Uses the same matching as UpdateSignDate, but the matched signature gets the new
        /// resolution and is saved through Update instead of having its date refreshed.
        /// </summary>
        private static void UpdateSign(Dictionary<ReferenceObject, List<SignatureData>> objectSignatures)
        {
            foreach (var references in objectSignatures)
                foreach (var signData in references.Value)
                {
                    var newsign = references.Key.Signatures.FirstOrDefault(s =>
                    s.Actual && s.SourceSignature.State != SelroLia.DOCs.Data.SignatureState.Inactive &&
                    s.UserId == signData.User.Id &&
                    s.SignatureObjectType == signData.Signature);
                    if (newsign == null)
                        references.Key.SetSignature(signData.User, signData.Signature, signData.Resolution, false);
                    else
                    {
                        newsign.Resolution = signData.Resolution;
                        newsign.Update();
                    }
                }
        }


        /// <summary>
        /// Выход из этапа.
        /// </summary>
        /// <param name="context">Контекст события.</param>
        /// <param name="data">Данные для этапа.</param>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            // Process data is updated before Unregister and before the exit event is raised.
            UpdateLocalVariables(true);
            SetNextObjects(true);
            UpdateComments(true);

            Unregister(true);

            // If the exit event reports failure, changes are not applied and no transition is
            // taken.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false, true))
                return;

            ApplyChanges(data);
            data.ActiveAction.GoTransitions(data);
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Обработать параметры подписи.
        /// </summary>
        /// <param name="context">Контекст события.</param>
        /// <param name="data">Данные для этапа.</param>
        /// <param name="sign">Параметры подписи. Описывает подписание конкретного документа из выбранного набора.</param>
        /// <param name="objects">Объекты, которые будут подписаны.</param>
        private static Exception ProcessSign(EventContext context, StateContextData data,SignReferenceObject sign, IEnumerable<ReferenceObject> objects, Dictionary<ReferenceObject, List<SignatureData>> objectSignatures)
        {
            // Values from the stored entry are used only where the context holds no runtime
            // parameter value for that field.
            var referenceGuid = Guid.Empty;
            var objectType = Guid.Empty;
            var signTypeGuid = Guid.Empty;
            var linkPath = string.Empty;
            var useSpecifiedReference = false;

            // A runtime Reference value sets useSpecifiedReference, so the stored class and the
            // link path are ignored. A value that is not a ReferenceInfo yields an empty guid.
            if (context.ExistParameterValue(sign, SignReferenceObject.Fields.Reference))
            {
                useSpecifiedReference = true;
                referenceGuid = (context.GetParameterValue(sign, SignReferenceObject.Fields.Reference) as ReferenceInfo)?.Guid ?? Guid.Empty;
            }
            else
            {
                referenceGuid = sign.ReferenceGuid;
            }

            if (context.ExistParameterValue(sign, SignReferenceObject.Fields.ObjectType))
            {
                objectType = (context.GetParameterValue(sign, SignReferenceObject.Fields.ObjectType) as ClassObject)?.Guid ?? Guid.Empty;
            }
            else if (useSpecifiedReference)
            {
                // With a runtime reference but no runtime class, the class filter stays empty
                // instead of being taken from the stored entry.
                objectType = Guid.Empty;
            }
            else
            {
                objectType = GetGuid(sign.ObjectType);
            }

            if (context.ExistParameterValue(sign, SignReferenceObject.Fields.SignType))
            {
                signTypeGuid = (context.GetParameterValue(sign, SignReferenceObject.Fields.SignType) as SignatureType)?.Guid ?? Guid.Empty;
            }
            else
            {
                signTypeGuid = sign.SignType;
            }

            ReferencePath linkReferencePath = null;

            // The link path is read only when the reference comes from the stored entry.
            if (!useSpecifiedReference)
            {
                if (context.ExistParameterValue(sign, SignReferenceObject.Fields.Link))
                {
                    linkReferencePath = context.GetParameterValue(sign, SignReferenceObject.Fields.Link) as ReferencePath;
                }
                else
                {
                    linkPath = sign.LinkPath.Value;
                }
            }

            // Without a signature type the entry queues nothing and still counts as a success.
            if (signTypeGuid != Guid.Empty)
            {
                var parameterUser = sign.StorageUser;

                // When an executor provider is set, the last resolved executor replaces the stored
                // user, and the stored user stays if none resolves. Otherwise the User relation
                // value is used, even if it is null.
                if (!sign.ExecutorProvider.IsEmpty && sign.ExecutorProvider.Value != Guid.Empty)
                {
                    var executor = IndirectExecutorsManager.GetExecutors(context, data, sign).LastOrDefault();

                    if (executor != null)
                    {
                        parameterUser = executor;
                    }
                }
                else
                {
                    parameterUser = context.GetToOneValue<UserReferenceObject>(sign, SignReferenceObject.Relations.User);
                }

                bool usingRoles = sign.UsingRoles;
                var resolution = context.GetValue<string>(sign, SignReferenceObject.Fields.Resolution);

                // A runtime link path takes priority. Otherwise the stored path string is parsed,
                // and if parsing fails or gives null, the objects themselves are signed.
                if (linkReferencePath != null || ReferencePath.TryParse(linkPath, context.Connection, out linkReferencePath) && linkReferencePath != null)
                {
                    // Each user the process returns for the chosen user, or for its roles when
                    // usingRoles is set, is queued. The first user whose link signing fails ends
                    // the entry with an error.
                    foreach (var user in data.Process.GetUsers(parameterUser, usingRoles))
                    {
                        if (!ChangeSignature(user, referenceGuid, objectType, signTypeGuid, resolution, linkReferencePath, objects, objectSignatures))
                            return new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.FailedToSetSignatureOnLinkText);
                    }
                }
                else
                {
                    foreach (var user in data.Process.GetUsers(parameterUser, usingRoles))
                    {
                        // Direct signing has no failure result.
                        ChangeSignature(user, referenceGuid, objectType, signTypeGuid, resolution, objects, objectSignatures);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Queues one SignatureData per user for each object that passes IsNotMatchObject. A null
        /// user or an unknown signature type guid queues nothing, without any error.
        /// </summary>
        private static void ChangeSignature(User user, Guid referenceGuid, Guid objectType, Guid signTypeGuid, string resolution, IEnumerable<ReferenceObject> objects, Dictionary<ReferenceObject, List<SignatureData>> objectSignatures)
        {
            if (user == null)
                return;

            var signatureType = user.Reference.Connection.SignatureTypes.FirstOrDefault(st => st.Guid == signTypeGuid);

            if (signatureType == null)
                return;

            foreach (var reference in objects)
            {
                if (IsNotMatchObject(referenceGuid, objectType, reference))
                    continue;

                // The list is created on first use for each object, so the dictionary keys are
                // exactly the objects that have at least one pending signature.
                if (!objectSignatures.TryGetValue(reference, out List<SignatureData> references) || references == null)
                {
                    references = new List<SignatureData>();
                    objectSignatures[reference] = references;
                }

                var signature = new SignatureData(user, signatureType, resolution);

                references.Add(signature);
            }
        }

        /// <summary>
        /// Signs the objects reached through the link path from each matching object. Returns false
        /// when a source object has no linked value while a class filter is set.
        /// </summary>
        private static bool ChangeSignature(User user, Guid referenceGuid, Guid objectType, Guid signTypeGuid, string resolution, ReferencePath path, IEnumerable<ReferenceObject> objects, Dictionary<ReferenceObject, List<SignatureData>> objectSignatures)
        {
            var foundReference = false;

            foreach (var reference in objects)
            {
                if (IsNotMatchObject(referenceGuid, objectType, reference))
                    continue;

                var objectValue = reference.GetObjectValue(path, false);

                // With no class filter, a missing link value only skips the object. With a class
                // filter, it stops the scan and reports failure; signatures queued earlier stay in
                // the dictionary but are discarded by Enter.
                if (objectValue == ObjectValue.Null)
                {
                    if (objectType == Guid.Empty)
                        continue;

                    foundReference = true;
                    break;
                }

                var objs = new List<ReferenceObject>();

                // Collection values contribute only their reference object items, and a value that
                // is neither a collection nor an object contributes nothing.
                if (objectValue.IsCollection)
                {
                    foreach (var referenceValue in ((ListObjectValueCollection)objectValue).Values.OfType<ReferenceObjectValue>())
                    {
                        objs.Add(referenceValue.Object);
                    }
                }

                if (objectValue.IsObject)
                {
                    objs.Add(((ReferenceObjectValue)objectValue).Object);
                }

                // Linked objects are passed with empty reference and class guids instead of the
                // configured ones, which were already checked against the source object.
                ChangeSignature(user, Guid.Empty, Guid.Empty, signTypeGuid, resolution, objs, objectSignatures);
            }

            return !foundReference;
        }

        private sealed class SignatureData
        {
            public SignatureData(User user, SignatureType signature, string resolution)
            {
                User = user;
                Signature = signature;
                // A null or empty resolution is replaced by the default signing comment text.
                Resolution = string.IsNullOrEmpty(resolution) ? Resources.Strings.Texts.SetSignatureComment : resolution;
            }

            public User User { get; }
            public SignatureType Signature { get; }
            public string Resolution { get; }
        }

        #endregion

    }
}
