using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовый класс для работ, изменяющих связь у элемента ссылки.
    /// </summary>
    public abstract class ChangeLinkActivityBase : CodeActivity<object>, IReferenceActivity, ILinkActivity
    {
        /// <summary>
        /// Registers the reference and link constraints so the designer validates them for every
        /// derived activity.
        /// </summary>
        public ChangeLinkActivityBase()
        {
            Constraints.AddReference(this);
            Constraints.AddLink(this);
        }

        /// <summary>
        /// Изменение связи у элемента ссылки.
        /// </summary>
        protected abstract bool ChangeLink(ReferenceObject referenceObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject);

        /// <summary>
        /// Выражение, определяющее редактируемый элемент ссылки.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.VariableExpression]
        public InArgument<string> Object { get; set; }

        /// <summary>
        /// Выражение, определяющее объект справочника, с которым устанавливается связь.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [SelroLia.DOCs.Model.Macros.Flowchart.Classes.VariableExpression]
        public InArgument<string> LinkedObject { get; set; }

        /// <summary>
        /// Выражение, определяющее редактируемую ссылку.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Reference { get; set; }

        /// <summary>
        /// Выражение, определяющее имя связи, которая устанавливается.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Link { get; set; }

        /// <summary>
        /// Вызывается при регистрации метаданных действия.
        /// </summary>
        /// <param name="metadata">Экземпляр класса, используемый для регистрации метаданных действия.</param>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // The edited object must resolve to a reference object; the cast before ChangeLink
            // relies on this check.
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject);

            // Subclasses that require a linked object turn this on and supply their own message
            // through ErrorValidationLinkedObjectMessage.
            if (IsValidateLinkedObject)
            {
                if (LinkedObject == null || LinkedObject.Expression == null)
                {
                    metadata.AddValidationError(ErrorValidationLinkedObjectMessage);
                }
            }

            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Возвращает значение, указывающее, нужна ли проверка на существование связанного объекта.
        /// </summary>
        protected virtual bool IsValidateLinkedObject => false;

        /// <summary>
        /// Возвращает сообщение об ошибке проверки объекта связи
        /// </summary>
        protected virtual string ErrorValidationLinkedObjectMessage => null;

        /// <summary>
        /// Вызывается при выполнении действия.
        /// </summary>
        /// <param name="context">Контекст выполнения действия.</param>
        protected sealed override object Execute(CodeActivityContext context)
        {
            try
            {
                // A missing target object is not an error: the activity returns false and changes
                // nothing.
                ObjectAccessor referenceObject = ActivityDataHelper.GetObjectAccessorValue(context, Object, false);
                if (referenceObject == null)
                {
                    return false;
                }

                // The linked object may be null here, for example when a subclass clears a link.
                ReferenceObject linkedObject = ActivityDataHelper.GetReferenceObjectValue(context, LinkedObject);

                ReferenceInfo referenceInfo = ExpressionHelper.FindReference(context, Reference);
                string linkName = Link.Get(context);

                // An unknown link name also ends with false instead of an exception.
                if (!ExpressionHelper.TryParseLink(referenceInfo, linkName, out var link))
                {
                    return false;
                }

                // Raised before the change so the object is put into the changing state first.
                referenceObject.OnChanging();
                return ChangeLink((ReferenceObject)referenceObject, link, linkedObject);
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }
    }
}
