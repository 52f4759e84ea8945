/*
 * Static LogField definitions for searching the import-data log. Along with the common event
 * fields, it adds the imported file name and the target group. The group fields are exposed under
 * names that differ from the names they are built with.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class ImportDataLogFields
    {
        protected ImportDataLogFields() { }

        public static readonly LogField Id = new LogField(
            "PK", Texts.Identifier, ParameterType.BigInt);
        public static readonly LogField EventType = new LogField(
            "EventType", Texts.EventTypeText, ParameterType.Int);
        /// <summary>
        /// Время наступления события.
        /// </summary>
        public static readonly LogField EventTime = new LogField(
            "EventTime", Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        /// <summary>
        /// Пользователь, совершивший событие.
        /// </summary>
        public static readonly LogField UserId = new LogField(
            "UserId", Texts.User, ParameterType.Int);
        /// <summary>
        /// Адрес рабочей станции.
        /// </summary>
        public static readonly LogField HostId = new LogField(
            "HostId", Texts.HostText, ParameterType.Int);
        public static readonly LogField FileName = new LogField(
            "FileName", Texts.FileNameText, ParameterType.VarChar);
        /// <summary>
        /// GroupId is typed VarChar even though the other Id fields in these sets are Int or
        /// BigInt, so filter values for it must be strings.
        /// </summary>
        public static readonly LogField GroupId = new LogField(
            "GroupId", Texts.GroupId, ParameterType.VarChar);
        /// <summary>
        /// The GroupName member is built with the name "Caption", so filters on a group's name go
        /// through "Caption".
        /// </summary>
        public static readonly LogField GroupName = new LogField(
            "Caption", Texts.Group, ParameterType.VarChar);
    }
}
