/*
 * Exposes server operations for dialog groups and pages, parameter list values, signature types
 * and signatures, search, private folders, tolerance tables, user event handlers, user settings,
 * and schemes and stages. Every method opens a DatabaseClientMethodSession for the call, labelled
 * with SessionData.ClientViewId, a method name and some of the arguments. It then builds a gateway
 * over that session's Database and SessionData, hands the work to it, and disposes the session
 * when the using block ends. A FaultException is logged and rethrown unchanged. Any other
 * exception becomes a fault through Fault.Build with a per-method InernalError code. Some methods
 * also notify EventServerConnection after a change, and the settings and scheme methods nest a
 * DatabaseSession inside the method session.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.EventServer;

namespace SelroLia.DOCs.Server
{
    internal partial class ApplicationServer : IApplicationServer
    {
        #region Диалоги

        /// <inheritdoc />
        public void SwapDialogGroupPages(int dialogGroupId, int page1, int page2)
        {
            // The method session lives only for this one call, and its using block disposes it
            // whether the swap completes or throws. How the two pages trade places inside the
            // group is decided entirely by DialogsGateway.SwapDialogGroupPages.
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SwapDialogGroupPages), dialogGroupId, page1, page2))
                    new DialogsGateway(handler.Database, SessionData).SwapDialogGroupPages(dialogGroupId, page1, page2);
            }
            catch (FaultException fault)
            {
                // A FaultException is already a fault meant for the client, so it is only logged
                // here. The bare throw that follows rethrows the same object with its original
                // stack trace instead of wrapping it a second time.
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is turned by Fault.Build into a fault tagged with this
                // method's InernalError code, so clients receive a coded fault rather than a raw
                // server exception. This catch has to stay below the FaultException one, because
                // FaultException derives from Exception and C# rejects a catch clause that follows
                // one already catching its type.
                throw Fault.Build(InernalError.SwapDialogGroupPages, e);
            }
        }

        /// <inheritdoc />
        public void SwapDialogGroups(int group1, int group2)
        {
            // Same wrapper as the page swap, but both arguments are group ids rather than pages
            // within one group, and both are recorded in the method session.
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SwapDialogGroups), group1, group2))
                    new DialogsGateway(handler.Database, SessionData).SwapDialogGroups(group1, group2);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                // The distinct SwapDialogGroups code lets a fault show which of the two swap
                // operations failed.
                throw Fault.Build(InernalError.SwapDialogGroups, e);
            }
        }

        /// <inheritdoc />
        public void AddDialogPageToGroup(int groupId, int pageId)
        {
            try
            {
                // The gateway works on a set of pages, so the single pageId is wrapped in a
                // one-element array. Adding several pages would use the same gateway call with a
                // longer array.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (AddDialogPageToGroup), groupId, pageId))
                    new DialogsGateway(handler.Database, SessionData).AddPagesToGroup(groupId, new[] {pageId});
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.AddDialogPageToGroup, e);
            }
        }

        /// <inheritdoc />
        public void RemoveDialogPageFromGroup(int groupId, int pageId)
        {
            try
            {
                // Removal takes the opposite shape to adding: the single page id goes straight to
                // RemovePageFromGroup without being wrapped in an array.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (RemoveDialogPageFromGroup), groupId, pageId))
                    new DialogsGateway(handler.Database, SessionData).RemovePageFromGroup(groupId, pageId);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.RemoveDialogPageFromGroup, e);
            }
        }

        /// <inheritdoc />
        public GuidKey SaveDialog(Dialog dialog)
        {
            try
            {
                // The key from SaveDialog is returned from inside the using block. Leaving the
                // block by return still runs Dispose, so the session is closed before the caller
                // receives the key.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SaveDialog), dialog))
                    return new DialogsGateway(handler.Database, SessionData).SaveDialog(dialog);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveDialog, e);
            }
        }

        /// <inheritdoc />
        public bool DeleteDialog(int id)
        {
            try
            {
                // The boolean comes unchanged from DialogsGateway.DeleteDialog. This wrapper adds
                // no check of its own and sends no change notification.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DeleteDialog), id))
                    return new DialogsGateway(handler.Database, SessionData).DeleteDialog(id);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteDialog, e);
            }
        }

        /// <inheritdoc />
        public GuidKey SaveDialogGroup(DialogGroup group)
        {
            try
            {
                // The whole group object is recorded in the session and passed to the gateway, and
                // the GuidKey the gateway produces is returned as is.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SaveDialogGroup), group))
                    return new DialogsGateway(handler.Database, SessionData).SaveDialogGroup(group);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveDialogGroup, e);
            }
        }

        /// <inheritdoc />
        public bool DeleteDialogGroup(int id)
        {
            try
            {
                // As with dialogs, whether a group was deleted is decided and reported only by the
                // gateway.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DeleteDialogGroup), id))
                    return new DialogsGateway(handler.Database, SessionData).DeleteDialogGroup(id);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteDialogGroup, e);
            }
        }

        /// <inheritdoc />
        public GuidKey SaveDialogPage(DialogPage page, int groupId)
        {
            try
            {
                // Only the page is recorded in the method session, while groupId is passed to the
                // gateway alone. The constant true is given as the gateway's third argument on
                // every call made from here.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SaveDialogPage), page))
                    return new DialogsGateway(handler.Database, SessionData).SaveDialogPage(page, groupId, true);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveDialogPage, e);
            }
        }

        /// <inheritdoc />
        public bool DeleteDialogPage(int id)
        {
            try
            {
                // Deletes a page by id alone, with no group id involved, and returns the gateway's
                // boolean unchanged.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DeleteDialogPage), id))
                    return new DialogsGateway(handler.Database, SessionData).DeleteDialogPage(id);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteDialogPage, e);
            }
        }

        #endregion

        #region Параметры
        /// <summary>
        /// Writes the list values of one parameter through ParametersGateway. Both the id and the
        /// whole collection are recorded in the session. Nothing is returned, so the caller sees
        /// either normal completion or a fault.
        /// </summary>
        public void SaveParameterListValues(int parameterId, ParameterListValueCollection values)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SaveParameterListValues),
                    parameterId, values))
                    new ParametersGateway(handler.Database, SessionData).SaveListValues(parameterId, values);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveParameterListValues, e);
            }
        }
        #endregion

        #region Подписи

        /// <summary>
        /// Returns the gateway's list of signature types unchanged, and no arguments are recorded
        /// in the session.
        /// </summary>
        public List<SignatureType> GetSignatureTypes()
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetSignatureTypes)))
                    return new SignatureGateway(handler.Database, SessionData).GetSignatureTypes();
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetSignatureTypes, e);
            }
        }

        /// <summary>
        /// Fetches one signature type by its GuidKey. Whatever the gateway returns for an unknown
        /// key is passed straight back.
        /// </summary>
        public SignatureType GetSignatureType(GuidKey key)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetSignatureType), key))
                    return new SignatureGateway(handler.Database, SessionData).GetSignatureType(key);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetSignatureType, e);
            }
        }

        /// <summary>
        /// Looks a signature type up by a string instead of a key. The outcome when nothing matches
        /// is whatever SignatureGateway.FindSignatureType returns.
        /// </summary>
        public SignatureType FindSignatureType(string signatureType)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (FindSignatureType), signatureType))
                    return new SignatureGateway(handler.Database, SessionData).FindSignatureType(signatureType);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.FindSignatureType, e);
            }
        }

        /// <summary>
        /// Adds a signature type and, only when a key comes back, tells the event server so other
        /// clients can react to the new type.
        /// </summary>
        public GuidKey AddSignatureType(SignatureType signType)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (AddSignatureType), signType))
                {
                    GuidKey key = new SignatureGateway(handler.Database, SessionData).AddSignatureType(signType);

                    // Casting to object makes this a plain reference test that ignores any ==
                    // operator GuidKey may define. The explicit cast to PrimaryKey then supplies
                    // the integer Id for the notification. If that cast fails, the exception is
                    // caught below and wrapped by Fault.Build.
                    if ((object)key != null)
                        EventServerConnection.OnSignatureTypeChanged(((PrimaryKey)key).Id, ChangeType.Added);

                    return key;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.AddSignatureType, e);
            }
        }

        public bool EditSignatureType(SignatureType signType)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (EditSignatureType), signType))
                {
                    // The Modified notification is sent only when the gateway reports success. A
                    // false result returns false with no notification.
                    if (new SignatureGateway(handler.Database, SessionData).EditSignatureType(signType))
                    {
                        // The id for the notification is taken from signType.Key, so the edited
                        // object must carry a key that converts to PrimaryKey.
                        EventServerConnection.OnSignatureTypeChanged(((PrimaryKey)signType.Key).Id, ChangeType.Modified);
                        return true;
                    }

                    return false;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.EditSignatureType, e);
            }
        }

        /// <summary>
        /// The key is already an integer id here, so the Deleted notification can use it directly
        /// without any conversion.
        /// </summary>
        public bool DelSignatureType(int key)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DelSignatureType), key))
                {
                    if (new SignatureGateway(handler.Database, SessionData).DelSignatureType(key))
                    {
                        // This notification runs while the method session is still open. An
                        // exception from it reaches the caller as a fault even though the gateway
                        // has already reported the deletion.
                        EventServerConnection.OnSignatureTypeChanged(key, ChangeType.Deleted);
                        return true;
                    }

                    return false;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DelSignatureType, e);
            }
        }

        /// <summary>
        /// Returns the gateway's answer unchanged and sends no notification; the client can use it
        /// to check a type before calling DelSignatureType.
        /// </summary>
        public bool IsSignatureTypeInUse(int key)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (IsSignatureTypeInUse), key))
                    return new SignatureGateway(handler.Database, SessionData).IsSignatureTypeInUse(key);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.IsSignatureTypeInUse, e);
            }
        }

        /// <summary>
        /// Unlike signature types, adding, editing or deleting a signature sends no event-server
        /// notification. The gateway's returned Signature is passed back to the caller.
        /// </summary>
        public Signature AddSignature(Signature sign)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (AddSignature), sign))
                    return new SignatureGateway(handler.Database, SessionData).AddSignature(sign);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.AddSignature, e);
            }
        }

        /// <summary>
        /// Returns the Signature produced by SignatureGateway.EditSignature rather than the object
        /// that was passed in.
        /// </summary>
        public Signature EditSignature(Signature sign)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (EditSignature), sign))
                    return new SignatureGateway(handler.Database, SessionData).EditSignature(sign);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.EditSignature, e);
            }
        }

        /// <summary>
        /// The whole Signature object, not just an id, identifies what the gateway deletes.
        /// </summary>
        public bool DelSignature(Signature sign)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DelSignature), sign))
                    return new SignatureGateway(handler.Database, SessionData).DelSignature(sign);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DelSignature, e);
            }
        }

        /// <summary>
        /// Signatures are addressed by three numbers together: reference id, object id and object
        /// version. All three are recorded in the session and passed to the gateway in the same
        /// order.
        /// </summary>
        public List<Signature> GetSignatures(int referenceId, int objectId, int objectVersion)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetSignatures),
                    referenceId, objectId, objectVersion))
                    return new SignatureGateway(handler.Database, SessionData).GetSignatures(referenceId, objectId, objectVersion);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetSignatures, e);
            }
        }

        /// <summary>
        /// Calls ClearObjectSignatures with the same three-part address plus setNotActual, all
        /// passed through unchanged. The returned boolean is the gateway's result.
        /// </summary>
        public bool ClearSignatures(int referenceId, int objectId, int objectVersion, bool setNotActual)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (ClearSignatures),
                    referenceId, objectId, objectVersion, setNotActual))
                    return new SignatureGateway(handler.Database, SessionData).ClearObjectSignatures(referenceId, objectId, objectVersion, setNotActual);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.ClearSignatures, e);
            }
        }

        #endregion

        #region Поиск
        /// <summary>
        /// Runs a search described by SearchInfo through FiltersGateway and returns the found
        /// objects as a ReferenceDataObjectCollection.
        /// </summary>
        public ReferenceDataObjectCollection Search(SearchInfo info)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (Search), info))
                    return new FiltersGateway(handler.Database, SessionData).Search(info);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.Search, e);
            }
        }
        #endregion

        #region Справочник
        /// <summary>
        /// Unlike the other gateways in this file, ReferenceGateway receives referenceId in its
        /// constructor, so the gateway call needs only the user and the load settings.
        /// </summary>
        public ReferenceDataObject GetPrivateFolder(int referenceId, int userId, DataLoadSettings loadSettings)
        {
            try
            {
                // loadSettings reaches the gateway but is not among the arguments recorded in the
                // method session.
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetPrivateFolder), referenceId, userId))
                    return new ReferenceGateway(handler.Database, referenceId, SessionData).GetPrivateFolder(userId, loadSettings);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetPrivateFolder, e);
            }
        }
        #endregion Справочник

        #region Таблицы допусков
        /// <summary>
        /// Returns the tolerance letters for one group as a list of strings, taken unchanged from
        /// TechnologyGateway.
        /// </summary>
        public List<string> GetToleranceLetters(int group)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetToleranceLetters), group))
                    return new TechnologyGateway(handler.Database, SessionData).GetToleranceLetters(group);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetToleranceLetters, e);
            }
        }

        /// <summary>
        /// The single-argument GetToleranceDigits returns the digits for a whole group.
        /// </summary>
        public List<int> GetToleranceDigits(int group)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetToleranceDigits), group))
                    return new TechnologyGateway(handler.Database, SessionData).GetToleranceDigits(group);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetToleranceDigits, e);
            }
        }

        /// <summary>
        /// The public name differs from the gateway call: this method uses the three-argument
        /// GetToleranceDigits overload, which narrows the digits by dimension and letter within the
        /// group. The session is labelled GetToleranceDigitsInUse.
        /// </summary>
        public List<int> GetToleranceDigitsInUse(double dimension, string letter, int group)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetToleranceDigitsInUse), dimension, letter, group))
                    return new TechnologyGateway(handler.Database, SessionData).GetToleranceDigits(dimension, letter, group);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetToleranceDigitsInUse, e);
            }
        }

        /// <summary>
        /// A tolerance is selected by four values together: dimension, letter, digit and group. All
        /// four are recorded and passed on in the same order.
        /// </summary>
        public Tolerance GetTolerance(double dimension, string letter, int digit, int group)
        {
            try
            {
                using (var handler = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetTolerance), dimension, letter, digit, group))
                    return new TechnologyGateway(handler.Database, SessionData).GetTolerance(dimension, letter, digit, group);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetTolerance, e);
            }
        }
        #endregion Таблицы допусков

        #region Пользовательские события
        /// <summary>
        /// The session variable is named session because the parameter already uses the name
        /// handler.
        /// </summary>
        public int SaveEventHandler(ParameterGroupEventHandler handler)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SaveEventHandler), handler))
                {
                    int handlerId = new EventHandlersGateway(session.Database, SessionData).SaveEventHandler(handler);
                    // The reference catalog of the handler's group is refreshed with Modified
                    // after every successful save, whatever id the save returns. A save that
                    // throws skips the refresh.
                    EventServerConnection.RefreshReferenceCatalog(handler.GroupId, ChangeType.Modified);
                    return handlerId;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveEventHandler, e);
            }
        }

        public bool DeleteEventHandler(int id)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DeleteEventHandler), id))
                {
                    var gateway = new EventHandlersGateway(session.Database, SessionData);
                    int groupId = 0;
                    // The gateway reports through the out parameter which group the deleted
                    // handler belonged to, because only the handler id is known on entry.
                    bool retval = gateway.DeleteEventHandler(id, out groupId);
                    // The catalog is refreshed only when the delete succeeds. When it returns
                    // false, groupId is not used.
                    if (retval)
                        EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Modified);

                    return retval;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteEventHandler, e);
            }
        }

        /// <summary>
        /// User events are saved with the constant true as the gateway's second argument, and
        /// unlike event handlers, no catalog refresh follows.
        /// </summary>
        public int SaveUserEvent(ParameterGroupEvent groupEvent)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SaveUserEvent), groupEvent))
                    return new EventHandlersGateway(session.Database, SessionData).SaveEvent(groupEvent, true);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.SaveUserEvent, e);
            }
        }

        /// <summary>
        /// Deleting a user event returns the gateway's boolean and sends no refresh, in contrast to
        /// DeleteEventHandler.
        /// </summary>
        public bool DeleteUserEvent(int id)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (DeleteUserEvent), id))
                    return new EventHandlersGateway(session.Database, SessionData).DeleteEvent(id);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.DeleteUserEvent, e);
            }
        }
        #endregion

        #region Пользовательские настройки
        public void ClearUserSettings(List<int> users, string application)
        {
            try
            {
                // Only the user list is recorded in the method session; application goes to the
                // gateway alone. The inner DatabaseSession wraps the gateway call and is disposed
                // first when the block ends, before the outer method session.
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (ClearUserSettings), users))
                using (new DatabaseSession(session.Database))
                    new SettingsGateway(session.Database, SessionData).ClearUserSettings(users, application, false);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.ClearUserSettings, e);
            }
        }

        /// <summary>
        /// clearViews is passed through to the gateway unchanged.
        /// </summary>
        public void ClearReferenceUsersSettings(int groupId, bool clearViews)
        {
            try
            {
                // The session label is the literal string ClearReferenceUserSettings rather than
                // nameof, so logs show that name instead of this method's name.
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ClearReferenceUserSettings", groupId))
                using (new DatabaseSession(session.Database))
                    new SettingsGateway(session.Database, SessionData).ClearReferenceUserSettings(groupId, clearViews);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                // The _WithClearViews error code is used for every failure here, whatever value
                // clearViews has.
                throw Fault.Build(InernalError.ClearReferenceUserSettings_WithClearViews, e);
            }
        }

        /// <summary>
        /// Сбросить пользовательские настройки Веб-клиента.
        /// </summary>
        /// <param name="groupId">Идентификатор справочника.</param>
        /// <param name="userId">Идентификатор пользователя, чьи настройки сбрасываются.</param>
        /// <param name="configId">Идентификатор конфигурации Веб-клиента.</param>
        public void ClearReferenceUserWebSettings(int groupId, int userId, Guid configId)
        {
            // Resets one user's Web-client settings for one reference and one configuration. All
            // three identifiers are recorded in the session and passed to the gateway.
            try
            {
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (ClearReferenceUserWebSettings), groupId, userId, configId))
                using (new DatabaseSession(session.Database))
                    new SettingsGateway(session.Database, SessionData).ClearReferenceUserWebSettings(groupId, userId, configId);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                // This shares the ClearReferenceUserSettings_WithClearViews code with
                // ClearReferenceUsersSettings, so the code alone does not tell the two apart.
                throw Fault.Build(InernalError.ClearReferenceUserSettings_WithClearViews, e);
            }
        }
        #endregion Пользовательские настройки
        #region Хранение состояния
        public SchemeData GetSchemes(List<int> ids)
        {
            try
            {
                // The gateway returns a single SchemeData for the whole list of ids, built inside
                // the nested DatabaseSession. Both sessions are disposed before the result leaves
                // this method.
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetSchemes), ids))
                using (new DatabaseSession(session.Database))
                    return new SchemeStageGateway(session.Database, SessionData).GetSchemes(ids);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetSchemes, e);
            }
        }

        /// <summary>
        /// Returns the stages of one group from SchemeStageGateway, inside the same nested
        /// DatabaseSession as GetSchemes.
        /// </summary>
        public List<Stage> GetStages(int groupId)
        {
            try
            {
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (GetStages), groupId))
                using (new DatabaseSession(session.Database))
                    return new SchemeStageGateway(session.Database, SessionData).GetStages(groupId);
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception e)
            {
                throw Fault.Build(InernalError.GetStages, e);
            }
        }
        #endregion Хранение состояния
    }
}
