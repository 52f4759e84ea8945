/*
 * Describes a mail attachment that refers to a reference object in a process. Its state is a small
 * XML-serializable record holding an engaged flag, the object's GUID and the GUID of its
 * reference's parameter group. The record is built from a live object, copied for Clone, or
 * written and read as XML text through GetData and SetData using the connection. The GUID
 * properties use the stored values first and fall back to the attached object.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public class ProcessObjectAttachment : ObjectAttachment
    {
        /// <summary>
        /// Attachments made from an object alone start out engaged.
        /// </summary>
        public ProcessObjectAttachment(ReferenceObject referenceObject)
            : this(referenceObject, true)
        {
        }

        public ProcessObjectAttachment(ReferenceObject referenceObject, bool isEngaged)
            : base(referenceObject)
        {
            // Both GUIDs are captured now so they are still there after serialization when no live
            // object is at hand.
            data = new ProcessObjectAttachmentData
                       {
                           IsEngaged = isEngaged,
                           ObjectGuid = referenceObject.Guid,
                           ReferenceGuid = referenceObject.Reference.ParameterGroup.Guid
                       };
        }

        /// <summary>
        /// Leaves data unset. IsEngaged and the GUID getters dereference it, so SetData must fill
        /// it before they are read.
        /// </summary>
        public ProcessObjectAttachment(ServerConnection connection, object attachmentData)
            : base(connection, attachmentData)
        {
        }

        protected ProcessObjectAttachment(ProcessObjectAttachment source)
            : base(source)
        {
            // Builds a new record instead of sharing the source's, so setting IsEngaged on the
            // clone leaves the source unchanged.
            data = new ProcessObjectAttachmentData
                       {
                           IsEngaged = source.IsEngaged,
                           ObjectGuid = source.ObjectGuid,
                           ReferenceGuid = source.ReferenceGuid
                       };
        }

        public bool IsEngaged
        {
            get
            {
                return data.IsEngaged;
            }
            set
            {
                data.IsEngaged = value;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                // The value is resolved once and then cached: a non-empty stored GUID wins, then
                // the attached object's GUID, else Guid.Empty. Later calls return the cached value
                // even if data is replaced.
                if (objectGuid == null)
                {
                    if (data.ObjectGuid != Guid.Empty)
                    {
                        objectGuid = data.ObjectGuid;
                    }
                    else if (Object != null)
                    {
                        objectGuid = Object.Guid;
                    }
                    else
                    {
                        objectGuid = Guid.Empty;
                    }
                }

                return objectGuid.Value;
            }

        }

        public Guid ReferenceGuid
        {
            get
            {
                // Resolved in the same order as ObjectGuid, with the fallback taken from the
                // object's reference parameter group.
                if (referenceGuid == null)
                {
                    if (data.ReferenceGuid != Guid.Empty)
                    {
                        referenceGuid = data.ReferenceGuid;
                    }
                    else if (Object != null)
                    {
                        referenceGuid = Object.Reference.ParameterGroup.Guid;
                    }
                    else
                    {
                        referenceGuid = Guid.Empty;
                    }
                }

                return referenceGuid.Value;
            }
        }

        public ProcessObjectAttachment Clone()
        {
            return new ProcessObjectAttachment(this);
        }

        protected override string GetData()
        {
            return XmlSerializerManager.Serialize(data, Connection, true, true);
        }

        protected override void SetData(string value)
        {
            data = XmlSerializerManager.Deserialize<ProcessObjectAttachmentData>(value, Connection, true);
        }

        private ProcessObjectAttachmentData data;
        private Guid? objectGuid;
        private Guid? referenceGuid;

        [Serializable]
        public class ProcessObjectAttachmentData
        {
            public ProcessObjectAttachmentData()
            {
                // With DefaultValue(true), an engaged flag is left out of the XML, and a missing
                // attribute reads back as engaged because of this constructor.
                IsEngaged = true;
            }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool IsEngaged { get; set; }

            [XmlAttribute]
            public Guid ObjectGuid { get; set; }

            [XmlAttribute]
            public Guid ReferenceGuid { get; set; }
        }
    }
}
