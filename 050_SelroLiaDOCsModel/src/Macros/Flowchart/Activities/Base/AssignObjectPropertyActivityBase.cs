using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовую реализацию действия по заданию значения свойства объекта.
    /// </summary>
    public abstract class AssignObjectPropertyActivityBase : NativeActivity, IActionActivity
    {
        /// <summary>
        /// Выполняет действие по заданию значения свойства объекта.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        /// <param name="objects">Объекты, которым задаётся заданное значение свойства с именем <see cref="actionString"/>.</param>
        /// <param name="actionString">Имя действия (свойства объекта), значение которого задаётся.</param>
        /// <param name="value">Задаваемое значение.</param>
        protected abstract void Execute(NativeActivityContext context, ObjectAccessor[] objects, string actionString, object value);

        /// <summary>
        /// Выражение, определяющее объект в контексте выполнения, которому задаётся значение заданного свойства.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.VariableExpression]
        public InArgument<string> Object { get; set; }

        /// <summary>
        /// Выражение, определяющее имя свойства объекта, значение которого задаётся.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Action { get; set; }

        /// <summary>
        /// Работа, определяющая задаваемое значение.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.ActivityExpression]
        public Activity<object> Value { get; set; }

        /// <summary>
        /// Возвращает наименование свойства <see cref="Object"/> на русском языке.
        /// </summary>
        protected virtual string ObjectCaption => Texts.ObjectCaption;

        /// <summary>
        /// Возвращает значение, определяющее, что тип объекта поддерживается на данной работе.
        /// </summary>
        /// <param name="objectType">Тип объекта.</param>
        /// <returns>Тип объекта поддерживается на данной работе</returns>
        protected virtual bool VerifyObjectType(Type objectType) =>
            AccessorManager.GetDefaultSupportedType(objectType) == DefaultSupportedType.ReferenceObject;

        /// <summary>
        /// Вызывается при регистрации метаданных действия.
        /// </summary>
        /// <param name="metadata">Экземпляр класса, используемый для регистрации метаданных действия.</param>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // The final true argument differs from ObjectPropertyActivityBase, which passes false
            // for the same check; keep them distinct when changing either.
            metadata.VerifyVariable(Object, ObjectCaption, VerifyObjectType, true);

            metadata.VerifyArgument(Action, Texts.ActionText);

            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Вызывается при выполнении действия.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        protected sealed override void Execute(NativeActivityContext context)
        {
            if (Value is null)
            {
                // With no value activity the property is still assigned, with a null value, rather
                // than skipped.
                OnActivityCompleted(context);
                return;
            }

            // The value activity runs first; the object and property name are read only in its
            // completion callback, so they reflect the state after the value was computed.
            context.ScheduleActivity(Value, OnActivityCompleted);
        }

        /// <summary>
        /// The defaults let the same method serve as the completion callback and as a direct call
        /// when there is no value activity.
        /// </summary>
        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            try
            {
                // Several objects may be targeted at once; subclasses receive the whole array and
                // decide how to apply the value to each.
                ObjectAccessor[] objects = ActivityDataHelper.GetObjectAccessorValues(context, Object, true);
                string action = Action.Get(context);

                Execute(context, objects, action, result);
            }
            catch (Exception exception)
            {
                // Any failure, including one from a subclass, is wrapped so the error names this
                // activity.
                throw new ActivityException(this, exception);
            }
        }
    }
}
