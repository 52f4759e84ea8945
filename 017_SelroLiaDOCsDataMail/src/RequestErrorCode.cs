/*
 * Data-contract enum of error codes a mail request can report, covering internal and database
 * failures, folder operations, message addressing and attachments, task roles and state, and
 * missing files or accounts.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum RequestErrorCode
    {
        [EnumMember]
        Internal = 0,

        [EnumMember]
        Database = 1,

        /// <summary>
        /// Codes 2 to 5 reject changes, moves or deletion of system folders and moving a folder
        /// into itself.
        /// </summary>
        [EnumMember]
        ChangeSystemFolder = 2,

        [EnumMember]
        MoveSystemFolder = 3,

        [EnumMember]
        MoveFolderIntoItself = 4,

        [EnumMember]
        DeleteSystemFolder = 5,

        [EnumMember]
        MessageFromOtherUser = 6,

        [EnumMember]
        NotOneFromAddress = 7,

        [EnumMember]
        FromAddressNotFound = 8,

        [EnumMember]
        NoAddressForSend = 9,

        [EnumMember]
        NoFileToAttach = 10,

        [EnumMember]
        NewParentFolderNotFound = 11,

        [EnumMember]
        TaskNotExist = 12,

        [EnumMember]
        UserIsNotExecutor = 13,

        [EnumMember]
        TaskNotSent = 14,

        [EnumMember]
        UserIsNotSender = 15,

        [EnumMember]
        FileNotFound = 16,

        [EnumMember]
        AccountNotFound = 17
    }
}
