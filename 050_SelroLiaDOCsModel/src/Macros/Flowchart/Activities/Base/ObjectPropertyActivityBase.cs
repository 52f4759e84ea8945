using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовую реализацию действия для работы со свойством объекта.
    /// </summary>
    public abstract class ObjectPropertyActivityBase : NativeActivity<object>, IActionActivity, ILinkActivity
    {
        /// <summary>
        /// Выполняет действие для работы со свойством объекта.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        /// <param name="referenceObject">Объект.</param>
        /// <param name="actionString">Наименование свойства на русском языке.</param>
        /// <param name="linkName">Наименование связи.</param>
        protected abstract object Execute(NativeActivityContext context, ObjectAccessor referenceObject, string actionString, string linkName);

        /// <summary>
        /// Выражение, определяющее объект, значение свойства которого определяется.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.VariableExpression]
        public InArgument<string> Object { get; set; }

        /// <summary>
        /// Выражение, определяющее наименования свойства.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Action { get; set; }

        /// <summary>
        /// Выражение, определяющее наименования связи.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Link { get; set; }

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
            // False here, unlike the assignment activity, which passes true.
            metadata.VerifyVariable(Object, ObjectCaption, VerifyObjectType, false);

            // Property-specific validation is delegated to the manager, which may modify the
            // metadata it receives by reference.
            ObjectPropertyManager.GetCacheMetadata(ref metadata, this);

            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Вызывается при выполнении действия.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        protected sealed override void Execute(NativeActivityContext context)
        {
            try
            {
                ObjectAccessor referenceObject = ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
                string action = Action.Get(context);

                string link = Link.Get(context);

                // A null object yields a null result without calling the subclass, so Execute
                // never sees a null accessor.
                object result = referenceObject is null ? null : Execute(context, referenceObject, action, link);

                Result.Set(context, result);
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }
    }
}
