/*
 * Lists the column value types a data contract can name; every member carries EnumMember, so it
 * serializes by its name.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.SyncData.Model.Service
{
    [DataContract]
    public enum ColumnTypes
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Boolean,
        [EnumMember]
        Byte,
        [EnumMember]
        Int16,
        [EnumMember]
        Int32,
        [EnumMember]
        Int64,
        [EnumMember]
        Single,
        [EnumMember]
        Double,
        [EnumMember]
        Decimal,
        [EnumMember]
        String,
        [EnumMember]
        Guid,
        [EnumMember]
        DateTime,
        [EnumMember]
        TimeSpan,
        [EnumMember]
        ByteArray
    }
}
