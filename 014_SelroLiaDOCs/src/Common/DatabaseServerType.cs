/*
 * Data-contract database server kinds, serialized by member name. SqlServer is zero, so an unset
 * value reads as SqlServer; Unknown is -1, listed after Firebird but lowest in value.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
    [DataContract]
    public enum DatabaseServerType
    {
        [EnumMember] SqlServer = 0,
        [EnumMember] Oracle = 1,
        [EnumMember] PostgreSql = 2,
        [EnumMember] Firebird = 3,
        [EnumMember] Unknown = -1,
        [EnumMember] Sqlite = 4,
        [EnumMember] MySql = 5,
        [EnumMember] Db2 = 6,
        [EnumMember] Sybase = 7,
        [EnumMember] MSAccessJet = 8,
        [EnumMember] MSSQLCE = 9,
        [EnumMember] AzureSql = 10,
        [EnumMember] Dot = 11
    }
}
