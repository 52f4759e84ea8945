using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Error details made of several strings (for example the parts of a concurrency message,
    /// which the client reads by position).
    /// </summary>
    [DataContract]
    public class StringArrayErrorData : ErrorData
    {
        public StringArrayErrorData(string[] data)
        {
            Data = data;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual string[] Data { get; protected set; }

        public override string ToString() => Data == null ? null : String.Join(", ", Data);
    }
}
