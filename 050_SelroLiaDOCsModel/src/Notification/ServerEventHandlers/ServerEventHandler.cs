/*
 * Holds a client-side, editable server event handler: an event type and source, an optional
 * reference, object and filter, a list of conditions, a task action, and a flag that marks it as
 * common or personal. Instances are built either from server data or, through the public
 * constructor, as new handlers owned by the current user. When built from server data, the
 * reference, object, filter and action are kept as ids or XML and are resolved on first read.
 * SaveCore and SaveCoreAsync call CreateDataForSave, which checks access rights and recipient
 * rules and packs the state into server data. UpdateData then copies back the Id, Guid and
 * creation date that the server returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.RPC.Client;

using DataServerEventHandler = SelroLia.DOCs.Data.ServerEventHandler;
using Strings = SelroLia.DOCs.Resources.Strings;
using ServerTask = SelroLia.DOCs.Model.Notification.ServerTasks.ServerTask;

namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
    public class ServerEventHandler : ICloneable
    { 
        private readonly ServerConnection _connection;

        /// <summary>
        /// Holds either a ServerTask.ActionSource, which is a type name plus XML not yet turned
        /// into an object, or an action that is already resolved.
        /// </summary>
        private TaskAction _action;

        /// <summary>
        /// A zero id or an empty filter XML here means that no reference, object or filter is set.
        /// </summary>
        private int _referenceId;
        private int _objectId;
        private string _filterXml;
        private readonly int _userId;
        private User _user;

        private ReferenceInfo _referenceInfo;
        private ReferenceObject _referenceObject;
        private Filter _filter;
        private bool _isCommon;

        internal ServerEventHandler(ServerConnection connection, DataServerEventHandler source)
        {
            _connection = connection;

            Id = source.Id;
            Guid = source.Guid;
            Name = source.Name;
            Comment = source.Comment;
            EventType = (EventType)source.EventType;
            EventSource = (EventSource)source.EventSource;
            Enabled = source.Enabled;
            CreationDate = source.CreationDate;
            _isCommon = source.IsCommon;

            _referenceId = source.Reference;
            _objectId = source.Object;
            _userId = source.UserId;
            _filterXml = source.Filter;

            // When ActionType is empty, _action stays null and CreateDataForSave throws until an
            // action is assigned.
            if (!string.IsNullOrEmpty(source.ActionType))
                Action = new ServerTask.ActionSource(_connection, source.ActionType, source.ActionXml);

            // Each condition is rewrapped with this handler as its owner.
            Conditions = new List<ServerEventHandlerCondition>(
                source.Conditions.Select(c => new ServerEventHandlerCondition(this, c)));
        }

        /// <summary>
        /// A new handler gets a fresh Guid and keeps Id 0, so IsAdded is true until a save result
        /// sets the Id.
        /// </summary>
        public ServerEventHandler(ServerConnection connection)
        {
            _connection = connection;

            Guid = Guid.NewGuid();
            Conditions = new List<ServerEventHandlerCondition>();
            _user = _connection.ClientView.GetUser();
            _userId = _connection.ClientView.UserId;
        }

        internal int Id { get; private set; }

        public ServerConnection Connection => _connection;

        public List<ServerEventHandlerCondition> Conditions { get; set; }

        public Guid Guid { get; private set; }

        /// <summary>
        /// Id stays 0 only until UpdateData stores the server's Id, so this is true for handlers
        /// that have not yet been saved.
        /// </summary>
        public bool IsAdded => Id == 0;

        public string Name { get; set; }

        public string Comment { get; set; }

        public EventType EventType { get; set; }

        public EventSource EventSource { get; set; }

        public ReferenceInfo Reference
        {
            // The value is looked up in the catalog once and then cached; setting the property
            // replaces the cache.
            get => _referenceInfo ??= _connection.ReferenceCatalog.Find(_referenceId);
            set
            {
                // Assigning the same non-null reference does nothing. Any real change clears
                // Object, which also sets _objectId to 0, because the old object belongs to the
                // previous reference.
                if (value == _referenceInfo && value != null)
                    return;

               _referenceInfo = value;
                _referenceId = _referenceInfo == null ? 0 : _referenceInfo.Id;

                Object = null;
            }
        }

        public ReferenceObject Object
        {
            // When no reference or object id is set the result is null; otherwise the object is
            // found once through the reference and then cached.
            get => Reference == null || _objectId == 0
                ? null
                : _referenceObject ??= Reference.CreateReference().Find(_objectId);
            set
            {
                if (_referenceObject == value && value != null)
                    return;

                _referenceObject = value;
                _objectId = value != null ? value.Id : 0;
            }
        }

        public Filter Filter
        {
            // The filter is deserialized lazily from _filterXml against the reference's
            // connection, so no filter can be read while Reference is null.
            get => Reference == null
                ? null
                : _filter ??= Filter.Deserialize(_filterXml, Reference.Connection);

            set
            {
                if (_filter == value && value != null)
                    return;

                _filter = value;
                // A null filter and a filter with no terms are both stored as empty XML.
                if (_filter == null || _filter.Terms.Count == 0)
                {
                    _filterXml = string.Empty;
                    return;
                }

                // The Guid serialization mode is set on the filter itself before it is serialized
                // into _filterXml.
                _filter.SerializationMode = ObjectSerializationMode.Guid;
                _filterXml = _filter.Serialize();
            }
        }

        public bool Enabled { get; set; }

        public TaskAction Action
        {
            get
            {
                // The first read replaces an unresolved ActionSource with the handler it creates,
                // and later reads return that same object.
                if (_action is ServerTask.ActionSource actionSource)
                    _action = actionSource.CreateHandler();

                return _action;
            }
            set => _action = value;
        }

        public User User
        {
            get
            {
                // The user is fetched again by _userId when it is not cached or the cached one is
                // no longer actual.
                if (_user == null || _user.IsNotActual)
                    _user = (User)_connection.References.Users.Find(_userId);
                return _user;
            }
        }

        public DateTime CreationDate { get; private set; }

        public bool IsCommon
        {
            get => _isCommon;
            set
            {
                // Making the handler common, or changing one that is already common, needs the
                // common right. Making it personal, or changing one that is already personal,
                // needs the personal right. So switching between common and personal in either
                // direction needs both rights.
                if (value || _isCommon)
                {
                    if (!AccessRights.IsCommandAllowed(Connection, AccessType.System.EditCommonEventHandlers))
                        throw new InvalidOperationException(Strings.Messages.NoAccessForEditCommonEventHandlers);
                }

                if (!value || !IsCommon)
                {
                    if (!AccessRights.IsCommandAllowed(Connection, AccessType.System.EditPersonalEventHandlers))
                        throw new InvalidOperationException(Strings.Messages.NoAccessForEditPersonalEventHandlers);
                }

                _isCommon = value;
            }
        }

        [Obsolete("Use ServerTaskManager.SaveEventHandler instead")]
        public bool Save()
        {
            return SaveCore();
        }

        private DataServerEventHandler CreateDataForSave()
        {
            // This reads the field and not Action, so an action that is still unresolved is saved
            // from its stored type name and XML without being turned into an object.
            if (_action == null)
                throw new InvalidOperationException(Strings.Messages.ActionIsNullError);

            if (IsCommon && !AccessRights.IsCommandAllowed(Connection, AccessType.System.EditCommonEventHandlers))
                throw new InvalidOperationException(Strings.Messages.NoAccessForEditCommonEventHandlers);

            if (!IsCommon && !AccessRights.IsCommandAllowed(Connection, AccessType.System.EditPersonalEventHandlers))
                throw new InvalidOperationException(Strings.Messages.NoAccessForEditPersonalEventHandlers);

            // Only an administrator or the handler's own user may save changes to a common handler
            // that already exists on the server.
            if (IsCommon && !IsAdded && !Connection.IsAdministrator && Connection.ClientView.GetUser() != User)
                throw new InvalidOperationException(Strings.Messages.AdministratorOrAuthorOnlyCanEditCommonEventHandlers);

            DataServerEventHandler dseh = new DataServerEventHandler
            {
                Guid = Guid,
                Name = Name,
                Comment = Comment,
                EventType = (int)EventType,
                EventSource = (int)EventSource,
                Reference = _referenceId,
                Object = _objectId,
                Enabled = Enabled,
                UserId = _userId,
                Filter = _filterXml,
                IsCommon = IsCommon
            };

            if (_action is ServerTask.ActionSource actionSource)
            {
                dseh.ActionType = actionSource.TypeName;
                dseh.ActionXml = actionSource.Xml;
            }
            else
            {
                // A resolved action is saved under its assembly-qualified type name together with
                // its XML serialization.
                Type type = _action.GetType();
                dseh.ActionType = type.AssemblyQualifiedName;
                dseh.ActionXml = XmlSerializerManager.Serialize(_action, type, _connection, true, true);
            }

            dseh.Conditions = Conditions.Select(c => c.GetData()).ToList();

            if (dseh.IsCommon && !AccessRights.IsCommandAllowed(Connection, AccessType.System.EditCommonEventHandlers))
                throw new InvalidOperationException(Strings.Messages.NoAccessForEditCommonEventHandlers);

            if (!dseh.IsCommon && !AccessRights.IsCommandAllowed(Connection, AccessType.System.EditPersonalEventHandlers))
                throw new InvalidOperationException(Strings.Messages.NoAccessForEditPersonalEventHandlers);

            // This runs after the data is built; it throws when a personal handler sends mail to
            // addresses the user does not own.
            ValidateRecipients();

            return dseh;
        }

        private bool UpdateData(ServerEventHandlerSaveResult result)
        {
            if (result == null)
                return false;

            Id = result.Id;
            Guid = result.Guid;
            // The stored creation date is kept when the server returns DateTime.MinValue.
            if (result.CreationDate != DateTime.MinValue)
                CreationDate = result.CreationDate;

            return true;
        }

        internal bool SaveCore()
        {
            DataServerEventHandler dseh = CreateDataForSave();
            // The result is true only when the server returns a save result, which UpdateData then
            // copies into this object.
            ServerEventHandlerSaveResult ser = _connection.Server.SaveServerEventHandler(dseh);

            return UpdateData(ser);
        }

        internal async ValueTask<bool> SaveCoreAsync(CancellationToken token)
        {
            DataServerEventHandler dseh = CreateDataForSave();
            ServerEventHandlerSaveResult ser = await _connection.Server.SaveServerEventHandlerAsync(dseh, token).ConfigureAwait(false);
            
            return UpdateData(ser);
        }

        private void ValidateRecipients()
        {
            // Common handlers and administrators skip recipient checks, and so does any action
            // that is not a SendMessageTaskAction.
            if (IsCommon || Connection.IsAdministrator)    
                return;

            if (Action is not SendMessageTaskAction sendMessage) 
                return;

            HashSet<string> validEmails = GetCurrentUserValidEmails();
            string currentUserId = Connection.ClientView.UserId.ToString();

            // In a personal handler, a recipient may not be a formula, a User recipient must be
            // the current user's id compared as a string, and an Email recipient must be one of
            // the user's own addresses. Recipients of any other type pass all three checks.
            if (sendMessage.MessageRecipients.Any(RecipientIsFormula))
                throw new InvalidOperationException(Strings.Messages.UncorrectMacroInPersonalSubscriptionError);

            if (sendMessage.MessageRecipients.Any(r => RecipientIsNotSpecificUser(r, currentUserId)))
                throw new InvalidOperationException(Strings.Messages.UncorrectUserInPersonalSubscriptionError);

            if (sendMessage.MessageRecipients.Any(r => RecipientHasInvalidEmail(r, validEmails)))
                throw new InvalidOperationException(Strings.Messages.UncorrectEmailInPersonalSubscriptionError);

            // The administrator list must meet all three rules at once and reports a single
            // separate error.
            if (sendMessage.Administrators.Any(r => RecipientIsFormula(r) || RecipientIsNotSpecificUser(r, currentUserId) || RecipientHasInvalidEmail(r, validEmails)))
                throw new InvalidOperationException(Strings.Messages.UncorrectAdminInPersonalSubscriptionError);
        }

        private static bool RecipientIsFormula(MessageRecipient mr) => mr.RecipientType == MessageRecipientType.Formula;

        private static bool RecipientIsNotSpecificUser(MessageRecipient mr, string currentUserId) => mr.RecipientType == MessageRecipientType.User && currentUserId != mr.Value;

        private static bool RecipientHasInvalidEmail(MessageRecipient mr, HashSet<string> validEmails) => mr.RecipientType == MessageRecipientType.Email && !validEmails.Contains(mr.Value);

        private HashSet<string> GetCurrentUserValidEmails()
        {
            // The set ignores case, so an address such as "A@x" matches "a@x". It holds the user's
            // own address and the address of each IMAP account, or that account's login when it
            // has no address.
            HashSet<string> result = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Connection.ClientView.GetUser().Email.Value };
            foreach (ImapAccount account in Connection.Mail.Accounts.OfType<ImapAccount>())
            {
                result.Add(string.IsNullOrEmpty(account.Email)
                            ? account.Imap.Login
                            : account.Email);
            }

            SmtpServerSettings settings = Connection.Mail.DOCsAccount.GetSmtpServerSettings();
            // The SMTP address is added only when it is set and the DOCs address is not used for
            // sending.
            if (settings is { UseDOCsEMail: false, EMail.Length: > 0 })
            {
                result.Add(settings.EMail);
            }
            return result;
        }

        [Obsolete("Use ServerTaskManager.DeleteEventHandler instead")]
        public bool Delete()
        {
            return DeleteCore();
        }

        internal bool DeleteCore()
        {
            // The handler is deleted by its Guid, so it does not need an Id.
            return _connection.Server.DeleteServerEventHandler(Guid);
        }

        internal ValueTask<bool> DeleteCoreAsync(CancellationToken token)
        {
            return _connection.Server.DeleteServerEventHandlerAsync(Guid, token);
        }

        public bool IsSubscribedTo(ReferenceObject referenceObject)
        {
            // The result is false when no object is set; otherwise both the reference id and the
            // object id must match.
            if (referenceObject == null || _objectId == 0)
                return false;

            return referenceObject.Reference?.Id == _referenceId
                && referenceObject.Id == _objectId;
        }

        public object Clone()
        {
            // The clone stays common only if the caller may edit common handlers; otherwise it
            // becomes personal and needs the personal right.
            bool isCommon = _isCommon && AccessRights.IsCommandAllowed(Connection, AccessType.System.EditCommonEventHandlers);

            if (!isCommon && !AccessRights.IsCommandAllowed(Connection, AccessType.System.EditPersonalEventHandlers))
                throw new InvalidOperationException(Strings.Messages.NoAccessForCloneEventHandlers);

            ServerEventHandler handler = new ServerEventHandler(_connection)
            {
                Name = Name,
                Comment = Comment,
                Enabled = Enabled,
                EventType = EventType,
                EventSource = EventSource,
                _filterXml = _filterXml,
                _objectId = _objectId,
                _referenceId = _referenceId,
                _isCommon = isCommon
            };

            // The action is rebuilt from its type name and XML, so the clone gets its own action
            // instance instead of sharing this one.
            if (_action is ServerTask.ActionSource actionSource)
                handler.Action = new ServerTask.ActionSource(_connection, actionSource.TypeName, actionSource.Xml);
            else
            {
                Type type = _action.GetType();
                string xml = XmlSerializerManager.Serialize(_action, type, _connection, true, true);
                handler.Action = new ServerTask.ActionSource(_connection, type.AssemblyQualifiedName, xml);
            }

            // In a personal clone, recipients that ValidateRecipients would reject are removed
            // instead of causing an error, so the save below succeeds.
            if (!isCommon && handler.Action is SendMessageTaskAction sendMessage)
            {
                HashSet<string> validEmails = GetCurrentUserValidEmails();
                string userId = Connection.ClientView.UserId.ToString();
                bool Predicate(MessageRecipient r) => RecipientIsFormula(r) || RecipientIsNotSpecificUser(r, userId) || RecipientHasInvalidEmail(r, validEmails);

                sendMessage.MessageRecipients.RemoveAll(Predicate);
                sendMessage.Administrators.RemoveAll(Predicate);
            }

            handler.Conditions = new List<ServerEventHandlerCondition>(
                Conditions.Select(c => new ServerEventHandlerCondition(handler, c)));

            // The clone has a new Guid and Id 0 and is saved here before it is returned, so
            // cloning always creates a handler on the server.
            _connection.ServerTaskManager.SaveEventHandler(handler);

            return handler;
        }
    }
}
