/*
 * Name and Guid of an object's stage for log descriptions. It can be built from raw values or from
 * a Stage, and CreateEmpty gives a value that counts as empty.
 */
using System;
using System.Diagnostics;

using SelroLia.DOCs.Data.Stages;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Описание GUIDа и имени состояния объекта
    /// </summary>
    [DebuggerDisplay("ObjectStageGuidNameDescription: Name={Name}; Guid={Guid}")]
    public sealed class ObjectStageGuidNameDescription : BaseGuidNameDescription
    {
        public ObjectStageGuidNameDescription(string className, Guid classGuid) : base(className, classGuid)
        {
        }

        /// <summary>
        /// Takes the stage Name and the Guid part of its Key; the Id is not kept.
        /// </summary>
        public ObjectStageGuidNameDescription(Stage stage) : this(stage.Name, stage.Key.Guid)
        {
        }

        /// <summary>
        /// Получить пустой экземпляр данного класса
        /// </summary>
        public static ObjectStageGuidNameDescription CreateEmpty()
        {
            // An empty name with Guid.Empty, so the inherited IsEmpty returns true.
            return new ObjectStageGuidNameDescription(string.Empty, Guid.Empty);
        }
    }
}
