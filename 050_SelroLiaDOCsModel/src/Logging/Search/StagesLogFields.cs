/*
 * Declares the fields for searching the stages log, each one mapping a data column to a display
 * name and a ParameterType. The class is abstract with a protected constructor, so it serves only
 * as a holder for these static fields.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class StagesLogFields
    {
        protected StagesLogFields()
        {
        }

        /// <summary>
        /// The display name here is the literal "ID" rather than a resource string.
        /// </summary>
        public static readonly LogField Id = new LogField("PK", "ID", ParameterType.BigInt);
        public static readonly LogField EventType = new LogField("EventType", Strings.Texts.EventTypeText, ParameterType.Int);
        public static readonly LogField EventTime = new LogField("EventTime", Strings.Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        public static readonly LogField UserId = new LogField("UserId", Strings.Texts.User, ParameterType.Int);
        public static readonly LogField HostId = new LogField("HostId", Strings.Texts.HostText, ParameterType.Int);
        /// <summary>
        /// The stage and scheme-stage names use VarChar, while the text fields in the other log
        /// field sets use NVarChar.
        /// </summary>
        public static readonly LogField Stage = new LogField("StageName", Strings.Texts.Stage, ParameterType.VarChar);
        public static readonly LogField Scheme = new LogField("SchemeStageName", Strings.Texts.SchemeStage, ParameterType.VarChar);
    }
}
