/*
 * Holds a scheduled server task: what triggers it, what it runs, each stored as a type string plus
 * an XML string, and the statistics of its last runs. Equality compares only the definition
 * fields, meaning Guid, Name, Comment, Enabled, UserId and the trigger and action values. Id and
 * the four execution statistics are ignored, so two copies that differ only in ExecuteCount are
 * equal. The hash uses Guid alone, which agrees with Equals because Guid is one of the compared
 * fields.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class ServerTask : IEquatable<ServerTask>
    {
        public ServerTask()
        {

        }

        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int Id
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Guid Guid
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string Name
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string Comment
        {
            get;
            set;
        }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual bool Enabled
        {
            get;
            set;
        }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual int UserId
        {
            get;
            set;
        }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual string TriggerType
        {
            get;
            set;
        }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        public virtual string TriggerXml
        {
            get;
            set;
        }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        public virtual string ActionType
        {
            get;
            set;
        }

        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual string ActionXml
        {
            get;
            set;
        }

        /// <summary>
        /// The execution times are non-nullable. A DateTime.MinValue, such as for a task that never
        /// ran, is left out of the contract.
        /// </summary>
        [DataMember(Order = 11, EmitDefaultValue = false)]
        public virtual DateTime LastSuccessExecuteTime
        {
            get;
            set;
        }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        public virtual DateTime LastExecuteTime
        {
            get;
            set;
        }

        [DataMember(Order = 13, EmitDefaultValue = false)]
        public virtual string LastExecuteResult
        {
            get;
            set;
        }

        [DataMember(Order = 14, EmitDefaultValue = false)]
        public virtual int ExecuteCount
        {
            get;
            set;
        }
        #endregion

        public bool Equals(ServerTask other)
        {
            // The string fields use ==, which is an ordinal comparison where two nulls are equal
            // and null differs from "".
            return other != null &&
                Guid == other.Guid &&
                Name == other.Name &&
                Comment == other.Comment &&
                Enabled == other.Enabled &&
                UserId == other.UserId &&
                TriggerType == other.TriggerType &&
                TriggerXml == other.TriggerXml &&
                ActionType == other.ActionType &&
                ActionXml == other.ActionXml;
        }

        public override bool Equals(object obj)
        {
            // Instances of subclasses also qualify through the is-pattern and are compared by the
            // same fields.
            return obj is ServerTask serverTask && Equals(serverTask);
        }

        public override int GetHashCode()
        {
            // Tasks with the same Guid but a different Name share a hash code without being equal,
            // which a hash set resolves through Equals.
            return Guid.GetHashCode();
        }
    }
}
