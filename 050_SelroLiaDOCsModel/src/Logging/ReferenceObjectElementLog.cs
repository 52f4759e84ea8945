using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Записи журнала объектов базы данных, для элементов с именем и уникальным идентификатором (GUID) - объект справочника.
    /// </summary>
    public class ReferenceObjectElementLog : GuidNameElementLog
    {
        /// <summary>
        /// Public read-only wrapper for a reference object element, exposing its name and GUID.
        /// </summary>
        internal ReferenceObjectElementLog(ReferenceObjectElement referenceObjectElement)
            : base(referenceObjectElement)
        {
        }
    }
}
