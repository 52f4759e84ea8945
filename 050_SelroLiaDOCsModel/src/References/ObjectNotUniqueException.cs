/*
 * Holds the model exceptions for a unique-index violation, a forbidden class change, and editing a
 * copy that is not current. ObjectNotUniqueException is built either from a server error, where it
 * rebuilds the checked object and a UniqueIndexCheckResult from the error data, or from local
 * objects. In both cases it composes a readable details text once at construction. Only that text
 * is kept across serialization, so CheckObject and CheckResult are null on a deserialized
 * instance.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Exceptions;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
    [Serializable]
    public class ObjectNotUniqueException : ModelException
    {
        /// <summary>
        /// Pulls an ObjectNotUniqueError out of the service error's custom data. If there is none,
        /// null is passed on and only the generic message is set.
        /// </summary>
        internal ObjectNotUniqueException(ServerConnection connection, ServiceDetailException exception)
            : this(connection, (exception?.Error as CustomErrorData)?.Get<ObjectNotUniqueError>())
        {
        }

        internal ObjectNotUniqueException(ServerConnection connection, ObjectNotUniqueError error)
            : base(Strings.Messages.ObjectNotUniqueExceptionMessage)
        {
            // Any missing piece of error data stops construction early. CheckObject, CheckResult
            // and the details then stay null, and ErrorDetails returns an empty string.
            if (error == null || error.CheckError == null || error.Object == null)
            {
                return;
            }

            var referenceInfo = connection.ReferenceCatalog.Find(error.Object.GroupId);
            // Details are built only for a reference that is found and has a normal activity
            // status.
            if (referenceInfo == null || referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
            {
                return;
            }

            // The index that failed is matched by id among the reference's indexes. If it is not
            // found there, there is nothing to describe.
            var index = referenceInfo.Description.Indexes.FirstOrDefault(i => i.Id == error.CheckError.IndexId);
            if (index == null)
            {
                return;
            }

            var reference = referenceInfo.CreateReference();
            // The load settings list only the parameters the server sent back, so the rebuilt
            // object carries exactly those values.
            var loadSettings = new LoadSettings(referenceInfo.Description);
            foreach (var parameter in error.Object.Parameters)
            {
                loadSettings.Add(parameter.ParameterId);
            }

            CheckObject = Internal.Loaders.ObjectConverter.CreateObject(error.Object, reference.Root, loadSettings);
            CheckResult = new UniqueIndexCheckResult
            (
                index,
                reference,
                error.CheckError.ObjectId,
                error.CheckError.Deleted,
                error.CheckError.AddedClientViewId
            );

            // Details are built last, because GetErrorDetails reads both CheckObject and
            // CheckResult. On this path no parent object is set, so the text names the reference
            // or list.
            _errorDetails = GetErrorDetails();
        }

        internal ObjectNotUniqueException(ReferenceObject ro, UniqueIndexCheckResult checkResult, ReferenceObject parentObject)
            : base(Strings.Messages.ObjectNotUniqueExceptionMessage)
        {
            CheckObject = ro;
            CheckResult = checkResult;
            _parentObject = parentObject;

            _errorDetails = GetErrorDetails();
        }

        /// <summary>
        /// Restores only the details string. The object and check result are not serialized.
        /// </summary>
        protected ObjectNotUniqueException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            _errorDetails = serializationInfo.GetString(nameof(_errorDetails));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(_errorDetails), _errorDetails);
        }

        public ReferenceObject CheckObject { get; }

        public UniqueIndexCheckResult CheckResult { get; }

        public override string ErrorDetails => _errorDetails ?? string.Empty;

        /// <summary>
        /// The owner is described in one of two ways. If the index has no Parent system parameter
        /// or no parent object was given, the owner is the reference, or for a one-to-many table
        /// the list and its master object. Otherwise it is the parent object, labelled with its
        /// class name or a generic caption.
        /// </summary>
        private string GetErrorDetails()
        {
            if (CheckResult == null)
            {
                return null;
            }

            var sb = new StringBuilder();

            string objectType;
            string objectName;
            if (CheckResult.Index.Parameters.FirstOrDefault(p => p.Info.SystemType == SystemParameterType.Parent) == null || _parentObject == null)
            {
                if (CheckObject.Reference.ParameterGroup.IsTableOneToMany)
                {
                    objectType = Texts.ObjectsList;
                    objectName = string.Format(Texts.ObjectsListNameOfObject, CheckObject.Reference.ParameterGroup.Name, CheckObject.Reference.LinkInfo.MasterObject);
                }
                else
                {
                    objectType = Texts.Reference;
                    objectName = CheckObject.Reference.ParameterGroup.Name;
                }
            }
            else
            {
                objectType = (_parentObject.Class == null ? Texts.ObjectCaption : _parentObject.Class.Name);
                objectName = _parentObject.ToString();
            }

            // Parent is left out of the listed values because the owner text already names it.
            // Example: an index on Parent and Code gives "Code = 'X1'".
            var indexParameters = CheckResult.Index.Parameters
                .Where(p => p.Info.SystemType != SystemParameterType.Parent)
                .Select(p => $"{p} = '{CheckObject.ParameterValues.GetParameter(p.Info.Id)}'");

            sb.AppendLine(string.Format(Strings.Messages.ObjectNotUniqueExceptionObjectDetails, objectType, objectName, string.Join(", ", indexParameters.ToArray())));

            // A match in the recycle bin takes precedence over an added-by message; at most one of
            // the two lines is appended.
            if (CheckResult.IsObjectDeleted)
            {
                sb.AppendLine(Strings.Messages.UniqueObjectObjectInRecycleBinMessage);
            }
            else if (CheckResult.AddedClientView != null)
            {
                sb.AppendLine(string.Format(Strings.Messages.UniqueObjectAddedMessage, CheckResult.AddedClientView.ToString()));
            }

            return sb.ToString();
        }

        private readonly ReferenceObject _parentObject;
        private readonly string _errorDetails;
    }

    [Serializable]
    public class CanNotChangeObjectClassException : ModelException
    {
        /// <summary>
        /// The message is built from the current class and the requested class.
        /// </summary>
        internal CanNotChangeObjectClassException(Classes.ClassObject @class, Classes.ClassObject newClass)
            : base(string.Format(Strings.Messages.CanNotChangeObjectClassError, @class, newClass))
        {
        }
    }

    [Serializable]
    public class EditNotActualCopyOfObjectException : ModelException
    {
        internal EditNotActualCopyOfObjectException()
            : base(Strings.Messages.EditNotActualCopyOfObjectError)
        {
        }
    }
}
