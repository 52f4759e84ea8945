/*
 * Picks which property of a reference a flowchart action reads: Name (0) or Guid (1). The labels
 * equal the member names in both languages.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
    /// <summary>
    /// Тип действия для объекта справочника.
    /// </summary>
    public enum ReferenceActionType
    {
        #region Name
        [CodeDefaultInfoAttribute(Language.EN, @"Name", Language.RU, @"Name")]
        Name,
        #endregion

        #region Guid
        [CodeDefaultInfoAttribute(Language.EN, @"Guid", Language.RU, @"Guid")]
        Guid,
        #endregion
    }
}
