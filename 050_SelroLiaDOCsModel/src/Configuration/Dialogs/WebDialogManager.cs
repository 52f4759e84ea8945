/*
 * Provides a `DialogManager` for one parameter group that handles the Web kind of dialogs and
 * lists.
 */
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    /// <summary>
    /// Менеджер WEB диалогов и списков
    /// </summary>
    public class WebDialogManager : DialogManager
    {
        /// <summary>
        /// All setup is left to the base manager.
        /// </summary>
        public WebDialogManager(ParameterGroup parameterGroup) : base(parameterGroup) { }

        /// <summary>
        /// Reports `DialogType.Web` as the kind of dialog this manager handles.
        /// </summary>
        internal override DialogType Type => DialogType.Web;
    }
}
