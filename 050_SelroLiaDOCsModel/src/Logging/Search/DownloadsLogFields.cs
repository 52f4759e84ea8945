/*
 * Static LogField definitions for searching the downloads log. Several names differ from the other
 * log sets: the key is an Int "FileId" instead of a BigInt "PK", and the event-time field is
 * backed by the name "Timestamp" even though it is exposed as EventTime.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class DownloadsLogFields
    {
        protected DownloadsLogFields() { }

        /// <summary>
        /// Int key named "FileId", captioned with Texts.Identifier. This set defines no "PK" field.
        /// </summary>
        public static readonly LogField FileId = new LogField(
            "FileId", Texts.Identifier, ParameterType.Int);
        /// <summary>
        /// Event type shares its name and Int type with the other log field sets.
        /// </summary>
        public static readonly LogField EventType = new LogField(
            "EventType", Texts.EventTypeText, ParameterType.Int);
        /// <summary>
        /// Время наступления события.
        /// </summary>
        public static readonly LogField EventTime = new LogField(
            "Timestamp", Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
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
        /// <summary>
        /// Client address is kept as VarChar text, separate from the Int HostId.
        /// </summary>
        public static readonly LogField ClientAddress = new LogField(
            "ClientAddress", Texts.IPAddress, ParameterType.VarChar);
        /// <summary>
        /// Путь к файлу в локальном хранилище.
        /// </summary>
        public static readonly LogField LocalPath = new LogField(
            "LocalPath", Texts.LocalPath, ParameterType.VarChar);
        /// <summary>
        /// Наименование файла.
        /// </summary>
        public static readonly LogField FileName = new LogField(
            "FileName", Texts.FileNameText, ParameterType.VarChar);
    }
}
