/*
 * Turns server attachment records into model attachment objects, with an abstract base that each
 * concrete kind extends. Create looks at the runtime type of the server record and, for object and
 * file records, at its ExtendedType string, which may name a model subclass to build by
 * reflection. A record it cannot map yields null instead of an exception. Subclasses check their
 * record through ValidateData and turn themselves back into server data through
 * ToServerAttachment.
 */
using System;

using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
    public abstract class Attachment
    {
        /// <summary>
        /// Each concrete subclass turns itself back into the server record of its own kind.
        /// </summary>
        internal abstract Data.Mail.Attachment ToServerAttachment();

        #region Конструкторы

        /// <summary>
        /// Id keeps its default of 0 and Owner stays null.
        /// </summary>
        internal Attachment()
        {
        }

        internal Attachment(Data.Mail.Attachment attachmentData)
        {
            // Only the numeric id of the server key is kept by the base class.
            Id = attachmentData.Key.Id;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Filled in by AttachmentCollection when it loads records or on Add, not by the
        /// constructors.
        /// </summary>
        internal MailItem Owner { get; set; }

        internal int Id { get; set; }

        public abstract string Name { get; }

        /// <summary>
        /// The Is* flags all default to false, so a subclass overrides only the one that fits its
        /// kind.
        /// </summary>
        public virtual bool IsFile
        {
            get { return false; }
        }

        public virtual bool IsObject
        {
            get { return false; }
        }

        public virtual bool IsMessage
        {
            get { return false; }
        }

        public virtual bool IsTask
        {
            get { return false; }
        }

        #endregion

        #region Публичные методы

        /// <summary>
        /// The server data a subclass constructor gets must be of the subclass's data type.
        /// </summary>
        protected static T ValidateData<T>(object attachmentData)
            where T : Data.Mail.Attachment
        {
            // The as-cast yields null both for a null argument and for a record of another type,
            // and both cases throw ArgumentException whose message is the expected type's full
            // name; for example, passing a file record where T is the object record type throws.
            return attachmentData as T ?? throw new ArgumentException(typeof(T).FullName, nameof(attachmentData));
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Internal Create

        internal static Attachment Create(ServerConnection connection, Data.Mail.Attachment attachmentData)
        {
            var objectAttachmentData = attachmentData as Data.Mail.ObjectAttachment;
            if (objectAttachmentData != null)
            {
                if (String.IsNullOrEmpty(attachmentData.ExtendedType))
                    return new ObjectAttachment(connection, objectAttachmentData);

                var type = Type.GetType(attachmentData.ExtendedType, throwOnError: false);
                if (type != null)
                {
                    // An extended type is accepted only if it derives from the model
                    // ObjectAttachment and has a public (ServerConnection, object) constructor,
                    // the shape CreateInstance is called with below; otherwise type becomes null
                    // and the method returns null.
                    var extendedTypeError = !typeof(ObjectAttachment).IsAssignableFrom(type);
                    if (!extendedTypeError)
                    {
                        var constructorInfo = type.GetConstructor(new Type[] { typeof(ServerConnection), typeof(object) });
                        extendedTypeError = constructorInfo == null;
                    }

                    if (extendedTypeError)
                        type = null;
                }

                return type == null ? null : (ObjectAttachment)Activator.CreateInstance(type, connection, attachmentData);
            }

            var fileAttachmentData = attachmentData as Data.Mail.FileAttachment;
            if (fileAttachmentData != null)
            {
                if (String.IsNullOrEmpty(attachmentData.ExtendedType))
                    return new FileAttachment(fileAttachmentData, false);

                // Inline HTML images are matched by name, either the short name or any string
                // starting with the full UI type name, before any reflection lookup.
                if (attachmentData.ExtendedType == "HtmlImageAttachment" || attachmentData.ExtendedType.StartsWith("SelroLia.DOCs.UI.Objects.MailUI.HtmlImageAttachment"))
                    return new HtmlImageAttachment(fileAttachmentData);

                var type = Type.GetType(attachmentData.ExtendedType, throwOnError: false);
                if (type != null)
                {
                    var extendedTypeError = !typeof(FileAttachment).IsAssignableFrom(type);
                    if (!extendedTypeError)
                    {
                        var constructorInfo = type.GetConstructor(new Type[] { typeof(object) });
                        extendedTypeError = constructorInfo == null;
                    }

                    if (extendedTypeError)
                        type = null;
                }

                return type == null ? null : (FileAttachment)Activator.CreateInstance(type, attachmentData);
            }

            var taskAttachmentData = attachmentData as Data.Mail.MailItemAttachment;
            if (taskAttachmentData != null) return new MailItemAttachment(connection, taskAttachmentData);

            return null;
        }

        #endregion
    }
}
