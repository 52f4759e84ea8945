/*
 * Raised when a user with an existing SID is created. Its message shows a readable account name
 * resolved from the SID, and the SID travels through serialization under the key "Sid".
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Principal;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Users
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    /// <summary>
    /// Исключение, возникающее когда попытались создать пользователя с существующим Sid
    /// </summary>
    [Serializable]
    public class DomainUserExistsException : ModelException
    {
        public DomainUserExistsException(string sid)
            : base(String.Format(Messages.DomainUserExistsError, GetUserName(sid)))
        {
            this.Sid = sid;
        }

        protected DomainUserExistsException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // The key must match the one written in GetObjectData, or deserialization fails to
            // restore Sid.
            this.Sid = serializationInfo.GetString("Sid");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Sid", this.Sid);
        }

        public string Sid { get; }

        /// <summary>
        /// A null or empty SID is returned unchanged.
        /// </summary>
        private static string GetUserName(string sidString)
        {
            if (string.IsNullOrEmpty(sidString))
            {
                return sidString;
            }

            string userName;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    // On Windows the SID is translated to an NT account name. Any failure falls
                    // back to the raw SID string; a translation that is not an NTAccount yields
                    // null.
                    userName = (new SecurityIdentifier(sidString).Translate(typeof(NTAccount)) as NTAccount)?.ToString();
                }
                catch
                {
                    userName = sidString;
                }
            }
            else
            {
                // On other platforms resolution is delegated to the Linux domain helper.
                userName = Common.Helpers.Linux.LinuxDomainHelper.GetUserName(sidString);
            }

            return userName;
        }
    }
}
