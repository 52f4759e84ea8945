using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Записи журнала объектов базы данных, для элементов с именем и уникальным идентификатором (GUID) - класс объекта.
    /// </summary>
    public class ObjectClassElementLog : GuidNameElementLog
    {
        /// <summary>
        /// Public read-only wrapper for an object class element.
        /// </summary>
        internal ObjectClassElementLog(ObjectClassElement objectClassElement)
            : base(objectClassElement)
        {
        }
    }
}
