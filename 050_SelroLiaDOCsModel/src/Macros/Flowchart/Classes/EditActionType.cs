/*
 * Editing steps a flowchart can apply to a reference object: begin changes, begin changes of
 * class, cancel, save and delete. Every member's attribute repeats the member name as its English
 * and Russian label.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
    /// <summary>
    /// Тип действия для объекта справочника.
    /// </summary>
    public enum EditActionType
    {
        #region BeginChanges
        /// <summary>
        /// Values are implicit from zero, BeginChanges 0 through Delete 4, so inserting or
        /// reordering members changes any stored numbers.
        /// </summary>
        [CodeDefaultInfoAttribute(Language.EN, @"BeginChanges", Language.RU, @"BeginChanges")]
        BeginChanges,
        #endregion


        #region BeginChangesClass

        [CodeDefaultInfoAttribute(Language.EN, @"BeginChangesClass", Language.RU, @"BeginChangesClass")]
        BeginChangesClass,
        #endregion

        #region CancelChanges
        [CodeDefaultInfoAttribute(Language.EN, @"CancelChanges", Language.RU, @"CancelChanges")]
        CancelChanges,
        #endregion

        #region Save
        [CodeDefaultInfoAttribute(Language.EN, @"Save", Language.RU, @"Save")]
        Save,
        #endregion

        #region Delete
        [CodeDefaultInfoAttribute(Language.EN, @"Delete", Language.RU, @"Delete")]
        Delete,
        #endregion
    }
}
