/*
 * Returns the comment that GetComment reads from the activity context, as this activity's untyped
 * Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class ProcessCommentActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption comes from the general Texts resources, not the processes ones.
        /// </summary>
        public static readonly string Name = Texts.CommentText;

        public ProcessCommentActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetComment();
        }

        #endregion Методы (переопределение)

    }
}
