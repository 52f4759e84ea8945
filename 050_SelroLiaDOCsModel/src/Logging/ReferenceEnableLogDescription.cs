/*
 * Log description for enabling an object. It adds no members, so all of its data comes from the
 * base class reading the ReferenceEnableXmlDescription. A null argument is rejected there with
 * ArgumentNullException.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Описание включения объекта. Событие <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
    /// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.EnableReference"/>.
    /// </summary>
    public class ReferenceEnableLogDescription : StructureLogBaseLogDescription
    {
        internal ReferenceEnableLogDescription(ReferenceEnableXmlDescription referenceEnableXmlDescription)
            : base(referenceEnableXmlDescription)
        {
        }
    }
}
