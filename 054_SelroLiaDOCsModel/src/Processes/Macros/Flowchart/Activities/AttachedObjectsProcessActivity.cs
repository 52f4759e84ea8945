/*
 * Returns the attached objects of the process, as GetAttachedObjects yields them from the activity
 * context, as the untyped Result read by later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class AttachedObjectsProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption comes from the general Texts resources and is reused as every instance's
        /// DisplayName.
        /// </summary>
        public static readonly string Name = Texts.ObjectsText;

        public AttachedObjectsProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetAttachedObjects();
        }

        #endregion Методы (переопределение)

    }
}
