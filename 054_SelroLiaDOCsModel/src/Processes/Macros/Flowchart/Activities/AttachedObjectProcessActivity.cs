/*
 * Returns the process's attached object, as given by GetAttachedObject on the activity context, as
 * this activity's untyped Result for use by later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class AttachedObjectProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption comes from the general Texts resources, not the processes ones.
        /// </summary>
        public static readonly string Name = Texts.ObjectCaption;

        public AttachedObjectProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetAttachedObject();
        }

        #endregion Методы (переопределение)
    }
}
