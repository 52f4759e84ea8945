/*
 * Name and Guid of an object's class for log descriptions. It can be built from raw values or from
 * a ClassObject, and CreateEmpty gives a value that counts as empty.
 */
using System;
using System.Diagnostics;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Описание GUIDа и имени класса объекта
    /// </summary>
    [DebuggerDisplay("ObjectClassGuidNameDescription: Name={Name}; Guid={Guid}")]
    public sealed class ObjectClassGuidNameDescription : BaseGuidNameDescription
    {
        public ObjectClassGuidNameDescription(string className, Guid classGuid) : base(className, classGuid)
        {
        }

        /// <summary>
        /// Takes the class Name and the Guid part of its Key; the Id is not kept.
        /// </summary>
        public ObjectClassGuidNameDescription(ClassObject classObject) : this(classObject.Name, classObject.Key.Guid)
        {
        }

        /// <summary>
        /// Получить пустой экземпляр данного класса
        /// </summary>
        public static ObjectClassGuidNameDescription CreateEmpty()
        {
            // An empty name with Guid.Empty, so the inherited IsEmpty returns true.
            return new ObjectClassGuidNameDescription(string.Empty, Guid.Empty);
        }
    }
}
