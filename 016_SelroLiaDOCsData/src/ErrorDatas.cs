/*
 * Error payloads that derive from ErrorData and travel as data contracts, each turning itself into
 * text through ToString. Three of them carry one value set in the constructor: a string, an
 * integer or a DatabaseErrorType code. The fourth builds its state from an exception: it walks the
 * exception and its inner exceptions and keeps each message and stack trace in two index-aligned
 * lists, next to a database error code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class StringErrorData : ErrorData
    {
        public StringErrorData(string message)
        {
            Message = message;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual string Message { get; protected set; }

        public override string ToString()
        {
            return Message;
        }
    }

    [DataContract]
    public class IntegerErrorData : ErrorData
    {
        /// <summary>
        /// Because of EmitDefaultValue = false, a Message of 0 is left out of the serialized
        /// output, and a reader gets the int default of 0 back.
        /// </summary>
        public IntegerErrorData(int message)
        {
            Message = message;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual int Message { get; protected set; }

        public override string ToString()
        {
            return Message.ToString();
        }
    }

    [DataContract]
    public class DatabaseErrorData : ErrorData
    {
        public DatabaseErrorData(DatabaseErrorType databaseErrorType)
        {
            DatabaseErrorType = databaseErrorType;
        }
        
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual DatabaseErrorType DatabaseErrorType { get; protected set; }

        public override string ToString()
        {
            return DatabaseErrorType.EnumToString();
        }
    }

    [DataContract]
    public enum DatabaseErrorType
    {
        [EnumMember]
        Unknown = -1,
        /// <summary>
        /// Missing is the zero value, so a DatabaseErrorType of Missing is omitted wherever it is
        /// marked EmitDefaultValue = false, while Unknown (-1) is always written.
        /// </summary>
        [EnumMember]
        Missing = 0,
        [EnumMember]
        Deadlock = 1,
        /// <summary>The server's database connection was lost and has been restored; the call can be retried.</summary>
        [EnumMember]
        DatabaseConnectionRestored = 2,
    }

    [DataContract]
    public class InternalErrorData : ErrorData
    {
        /// <summary>
        /// Both lists must exist before AddExceptionData runs, because it only appends to them. A
        /// null exception leaves both lists empty.
        /// </summary>
        public InternalErrorData(Exception e, DatabaseErrorType databaseErrorType = DatabaseErrorType.Missing)
        {
            Messages = new List<string>();
            StackTraces = new List<string>();
            DatabaseErrorType = databaseErrorType;
            AddExceptionData(e);
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual List<string> Messages { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual List<string> StackTraces { get; set; }
        
        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual DatabaseErrorType DatabaseErrorType { get; set; }

        /// <summary>
        /// Recurses down the InnerException chain and stops at the first null, adding one message
        /// and one stack trace per exception, outermost first. Messages[i] and StackTraces[i]
        /// therefore always describe the same exception.
        /// </summary>
        private void AddExceptionData(Exception e)
        {
            if (e == null)
                return;
            // The cap is 4000 characters. For example, a 5000-character message keeps its first
            // 4000, and a 30-character message is kept whole.
            const int maximalMessageLength = 2000 * 2;
            var message = e.Message.Substring(0, Math.Min(maximalMessageLength, e.Message.Length));
            Messages.Add($"[{e.GetType().Name}] {message}");
            StackTraces.Add(e.StackTrace);
            AddExceptionData(e.InnerException);
        }

        /// <summary>
        /// Produces three labelled lines. Each list is joined with newlines, so every message and
        /// every stack trace starts on its own line, and a null stack trace is joined as empty
        /// text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"DatabaseErrorType: {DatabaseErrorType.EnumToString()}");
            sb.AppendLine($"Messages: {string.Join(Environment.NewLine, Messages)}");
            sb.AppendLine($"StackTraces: {string.Join(Environment.NewLine, StackTraces)}");
            return sb.ToString();
        }
    }
}
