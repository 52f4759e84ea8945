/*
 * Implements a while loop through completion callbacks. ScheduleCondition runs Condition;
 * OnConditionComplete stops on false and otherwise schedules Body, and finishing Body schedules
 * Condition again. Execute is not overridden here, so a derived activity starts the loop by
 * calling ScheduleCondition.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовую реализацию действия по выполнению цикла "Пока".
    /// </summary>
    public abstract class WhileActivityBase : NativeActivity
    {
        /// <summary>
        /// Both callbacks are created on first use and then reused for every iteration.
        /// </summary>
        private CompletionCallback _onBodyComplete;
        private CompletionCallback<object> _onConditionComplete;

        /// <summary>
        /// Работа, возвращающая результат типа <see cref="Boolean"/>, проверяющая условие выполнения цикла.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.ActivityExpression]
        public Activity<object> Condition { get; set; }

        /// <summary>
        /// Возвращает или устанавливает работу, выполняющуюся, пока условие цикла равно True.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.ActivityExpression]
        public Activity Body { get; set; }

        /// <summary>
        /// Вызывается при регистрации метаданных действия.
        /// </summary>
        /// <param name="metadata">Экземпляр класса, используемый для регистрации метаданных действия.</param>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // Condition is checked through the project's VerifyActivity extension; Body is
            // optional.
            metadata.VerifyActivity(Condition, Texts.ConditionText);
            base.CacheMetadata(metadata);
        }

        protected void ScheduleCondition(NativeActivityContext context)
        {
            if (_onConditionComplete == null)
            {
                _onConditionComplete = OnConditionComplete;
            }
            context.ScheduleActivity(Condition, _onConditionComplete);
        }

        protected void OnConditionComplete(NativeActivityContext context, ActivityInstance completedInstance, object result)
        {
            // Any result that is not a bool, null included, stops the loop with a FormatException
            // that names the received type and Boolean.
            if (!(result is bool))
            {
                throw new FormatException(string.Format(Messages.TypeNotMatchError, result?.GetType(), typeof(bool).Name));
            }

            // A false result schedules nothing further, which ends the loop.
            if (!(bool)result)
                return;

            // With no Body, Condition is evaluated again at once, so the loop ends only when
            // Condition returns false.
            if (Body != null)
            {
                if (_onBodyComplete == null)
                {
                    _onBodyComplete = OnBodyComplete;
                }
                context.ScheduleActivity(Body, _onBodyComplete);
            }
            else
                ScheduleCondition(context);
        }

        /// <summary>
        /// Each Body completion starts the next iteration by checking Condition again.
        /// </summary>
        private void OnBodyComplete(NativeActivityContext context, ActivityInstance completedInstance)
        {
            ScheduleCondition(context);
        }
    }
}
