/*
 * Declares the fields for searching the updates log. Its version columns are searched as NVarChar
 * text, while the event type and the result are Int. None of the fields is nullable, so IsNull and
 * IsNotNull are not offered for any of them.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class UpdatesLogFields
    {
        protected UpdatesLogFields()
        {
        }

        public static readonly LogField Id = new LogField("PK", "ID", ParameterType.BigInt);
        public static readonly LogField EventType = new LogField("EventType", Strings.Texts.EventTypeText, ParameterType.Int);
        /// <summary>
        /// This is searched with the DateTime comparison operators, because LogField maps the
        /// offset type to DateTime.
        /// </summary>
        public static readonly LogField EventTime = new LogField("EventTime", Strings.Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        public static readonly LogField AppVersion = new LogField("AppVersion", Strings.Texts.ApplicationVersionText, ParameterType.NVarChar);
        public static readonly LogField PrevDbVersion = new LogField("PrevDBVersion", Strings.Texts.PrevDbVersionText, ParameterType.NVarChar);
        public static readonly LogField DbVersion = new LogField("DBVersion", Strings.Texts.DbVersionText, ParameterType.NVarChar);
        public static readonly LogField ContractVersion = new LogField("ContractVersion", Strings.Texts.ContractVersionText, ParameterType.NVarChar);
        /// <summary>
        /// The result is compared as a plain Int.
        /// </summary>
        public static readonly LogField Result = new LogField("Result", Strings.Texts.ResultText, ParameterType.Int);
    }
}
