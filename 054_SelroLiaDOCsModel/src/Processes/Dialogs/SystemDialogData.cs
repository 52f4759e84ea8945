/*
 * Describes a built-in system dialog with a fixed Guid, a name and a description, and takes its
 * type name from resources. Clone copies Guid, name, description and visibility formula into a new
 * instance and sets IsVisibleByDefault, true unless told otherwise.
 */
using System;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    public class SystemDialogData : BaseDialogData
    {
        internal SystemDialogData(Guid guid, string name, string description, string formulaVisible = null) : base(guid, name, formulaVisible)
        {
            Description = description;
        }

        internal SystemDialogData Clone(bool isVisibleByDefault = true)
        {
            return new SystemDialogData(Guid, Name, Description, FormulaVisible)
            {
                IsVisibleByDefault = isVisibleByDefault
            };
        }

        public override string TypeName => Texts.Systems;

        public string Description { get; }
    }
}
