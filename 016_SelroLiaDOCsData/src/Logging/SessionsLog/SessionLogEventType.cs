/*
 * Data-contract enum of session events, exchanged by member name, with explicit values from -1
 * (FakeType) to 4 (TimeoutExpired) and Undefined at 0.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SessionsLog
{
    [DataContract]
    public enum SessionLogEventType
    {
        [EnumMember]
        FakeType = -1, 
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        LoginSuccessful = 1, 
        [EnumMember]
        LoginFailed = 2, 
        [EnumMember]
        Logout = 3,
        [EnumMember]
        TimeoutExpired = 4
    }
}
