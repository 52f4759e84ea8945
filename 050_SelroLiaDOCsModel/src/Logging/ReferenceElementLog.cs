using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Записи журнала объектов базы данных, для элементов с именем и уникальным идентификатором (GUID) - справочник.
    /// </summary>
    public class ReferenceElementLog : GuidNameElementLog
    {
        /// <summary>
        /// Public read-only wrapper for a reference element.
        /// </summary>
        internal ReferenceElementLog(ReferenceElement referenceElement)
            : base(referenceElement)
        {
        }
    }
}
