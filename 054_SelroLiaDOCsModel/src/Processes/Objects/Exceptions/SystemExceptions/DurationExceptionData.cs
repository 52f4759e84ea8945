using System;
using System.Xml.Serialization;


namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Данные ошибки срыва сроков.
    /// </summary>
    [Serializable]
    public class DurationExceptionData
    {
        /// <summary>
        /// Время окончания.
        /// </summary>
        [XmlAttribute]
        public DateTime EndTime { get; set; }
    }
}
