/*
 * Log description for disabling an object. It adds no data of its own, so Action, ReferenceGuid,
 * ReferenceCaption and TableName all come from the base class. A null description throws
 * ArgumentNullException in the base constructor.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Описание отключения объекта. Событие <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
    /// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.DisableReference"/>.
    /// </summary>
    public class ReferenceDisableLogDescription : StructureLogBaseLogDescription
    {
        internal ReferenceDisableLogDescription(ReferenceDisableXmlDescription referenceDisableXmlDescription)
            : base(referenceDisableXmlDescription)
        {
        }
    }
}
