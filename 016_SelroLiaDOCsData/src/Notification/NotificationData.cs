/*
 * Carries one change notification: a token, a notification type, the changed reference, the kind
 * of change and a client view, with optional object and parent ids.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Notification
{
    [DataContract]
    public class NotificationData
    {
        /// <summary>
        /// Sets five of the seven members; ObjectId and ParentId stay 0 until assigned, and at 0
        /// they are omitted when serialized because EmitDefaultValue is false.
        /// </summary>
        public NotificationData(
            int token,
            NotificationType type,
            Int32 referenceId,
            ChangeType changeType,
            Int32 clientView)
        {
            Token = token;
            Type = type;
            ReferenceId = referenceId;
            ChangeType = changeType;
            ClientView = clientView;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int Token { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual NotificationType Type { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual Int32 ReferenceId { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual Int32 ObjectId { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual Int32 ParentId { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual ChangeType ChangeType { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual Int32 ClientView { get; set; }
    }
}
