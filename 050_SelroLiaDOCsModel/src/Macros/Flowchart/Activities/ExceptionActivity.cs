/*
 * Fails the workflow with a MacroException built from the result of the Exception operand. With no
 * operand it throws straight away with an empty message. Otherwise it schedules the operand and
 * throws from the completion callback, so each path through the code ends in a MacroException.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    #region Activities

    /// <summary>
    /// Вызов исключения.
    /// </summary>
    public sealed class ExceptionActivity : NativeActivity
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.ThrowText;

        /// <summary>
        /// Создает экземпляр активность вызова исключения
        /// </summary>
        public ExceptionActivity()
        {
            DisplayName = Name;
        }

        /// <summary>
        /// Исключение.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<Object> Exception { get; set; }

        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context)
        {
            // Execute has no try/catch, so this MacroException is not wrapped in ActivityException
            // as happens in the other activities.
            if (Exception == null)
                throw new MacroException(String.Empty, null);

            context.ScheduleActivity(Exception, OnActivityExceptionCompleted);
        }

        #region Methods

        private void OnActivityExceptionCompleted(NativeActivityContext context, ActivityInstance completedInstance, Object result)
        {
            // If the result is an Exception, it becomes the inner exception and the message is
            // empty. Any other value becomes the message through ToString, and a null result gives
            // a null message.
            if (result is Exception exception)
                throw new MacroException(String.Empty, exception);

            throw new MacroException(result?.ToString(), null);
        }

        #endregion // Methods
    }

    #endregion // Activities
}
