/*
 * Declares the log search fields common to the logs, each one mapping a log data column name to a
 * display name and a ParameterType. The class is abstract with a protected constructor, so it only
 * holds these shared fields.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class LogFields
    {
        protected LogFields()
        {
        }

        public static readonly LogField Id = new LogField("PK", "ID", ParameterType.BigInt);
        /// <summary>
        /// LogField offers the DateTime comparison operators for this offset type.
        /// </summary>
        public static readonly LogField EventTime = new LogField("EventTime", Strings.Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        public static readonly LogField User = new LogField("UserId", Strings.Texts.User, ParameterType.Int);
        public static readonly LogField ClientView = new LogField("ClientViewId", Strings.Texts.ClientViewHostText, ParameterType.Int);
        public static readonly LogField Host = new LogField("HostId", Strings.Texts.HostText, ParameterType.Int);

    }
}
