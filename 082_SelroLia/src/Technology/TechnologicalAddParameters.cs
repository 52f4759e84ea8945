using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Names and captions of additional parameters, shared by process, operation and step
    /// additional parameter catalogs.
    /// </summary>
    public static class TechnologicalAddParameters
    {
        /// <summary>
        /// Название дополнительного параметра СТП/ТП/СМП/операции. Параметр <c> CLS_PARM_NAME</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ParName = new Guid("58CC3724-4E21-4CF2-9AA1-EE7BB638CEAB");

        /// <summary>
        /// Подпись дополнительного параметра СТП/ТП/СМП/операции. Параметр <c> CLS_PARM_CAPTION</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ParCaption = new Guid("86FB8D51-00B1-4640-B45D-67B6EA612DEF");
    }
}
