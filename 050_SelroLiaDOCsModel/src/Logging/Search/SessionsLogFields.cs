/*
 * Declares the fields for searching the sessions log, each one pairing a data column with a
 * display name and a ParameterType. None of them is nullable or carries a reference Guid, so each
 * field's comparison operators come from its type alone.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class SessionsLogFields
    {
        protected SessionsLogFields()
        {
        }

        public static readonly LogField Id = new LogField("PK", Strings.Texts.Identifier, ParameterType.BigInt);
        public static readonly LogField EventType = new LogField("EventType", Strings.Texts.EventTypeText, ParameterType.Int);
        public static readonly LogField EventTime = new LogField("EventTime", Strings.Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        public static readonly LogField UserId = new LogField("UserId", Strings.Texts.User, ParameterType.Int);
        public static readonly LogField HostId = new LogField("HostId", Strings.Texts.HostText, ParameterType.Int);
        /// <summary>
        /// The configuration name is matched as NVarChar text.
        /// </summary>
        public static readonly LogField ConfigurationName = new LogField("ConfigurationName", Strings.Texts.ClientConfigurationText, ParameterType.NVarChar);
    }
}
