using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Описание GUIDа и имени объекта
    /// </summary>
    [DebuggerDisplay("ObjectGuidNameDescription: Name={Name}; Guid={Guid}")]
    public sealed class ObjectGuidNameDescription : BaseGuidNameDescription
    {
        /// <summary>
        /// Name and GUID are stored as given, with no checks.
        /// </summary>
        public ObjectGuidNameDescription(string objectName, Guid objectGuid) : base(objectName, objectGuid)
        {
        }

        /// <summary>
        /// Получить пустой экземпляр данного класса
        /// </summary>
        public static ObjectGuidNameDescription CreateEmpty()
        {
            // Empty name plus Guid.Empty, so IsEmpty returns true.
            return new ObjectGuidNameDescription(string.Empty, Guid.Empty);
        }
    }
}
