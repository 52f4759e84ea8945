using System.Activities;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    /// <summary>
    /// Активность, предоставляющая время выполняемого задания.
    /// </summary>
    public sealed class AcceptingTimeProcessTaskActivity : CodeActivity<object>
    {
        /// <summary>
        /// Имя активности.
        /// </summary>
        public static readonly string Name = Texts.AcceptingTimeText;

        #region Конструкторы

        /// <summary>
        /// Создает активность, предоставляющую время выполняемого задания.
        /// </summary>
        public AcceptingTimeProcessTaskActivity()
        {
            // The display name comes from the shared static Name, so the designer caption and Name
            // stay the same.
            DisplayName = Name;
        }

        #endregion

        #region Закрытые методы

        /// <summary>
        /// Производит действия, которые выполняются при вызове макроса.
        /// </summary>
        /// <param name="context">Контекст выполнения.</param>
        protected override object Execute(CodeActivityContext context)
        {
            // The value comes from the task extension. This activity adds no checks of its own, so
            // whatever it returns outside a task event is passed through.
            return context.GetAcceptingTime();
        }

        #endregion
    }
}
