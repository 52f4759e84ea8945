using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод подключения чертежа выбора заготовки к документу в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class AttachPieceDrawingToDocumentActivity : CodeActivity
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AttachPieceDrawingToDocumentActivity"/>.
        /// </summary>
        public AttachPieceDrawingToDocumentActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Аргументы инструкции

        /// <summary>
        /// Получает или задаёт выбор заготовки, чертёж которого нужно подключить.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(default(string))]
        [VariableExpression]
        public InArgument<string> Object { get; set; }

        /// <summary>
        /// Получает или задаёт документ, к которому нужно присоединить чертёж.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(default(string))]
        [VariableExpression]
        public InArgument<string> Document { get; set; }

        #endregion

        #region Переопределённые методы

        /// <summary>
        /// Задаёт возвращаемые данные, создаваемые в методе <see cref="Execute(System.Activities.CodeActivityContext)"/>.
        /// </summary>
        /// <param name="metadata">Объект, используемый для декларирования возвращаемых данных, изменения свойств и выполнения локальной проверки.</param>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // Object must be a variable whose type maps to PieceSelection; the caption falls back
            // to that type's display name.
            metadata.VerifyAccessorVariable(Object, TechnologicalDefaultSupportedType.PieceSelection);
            // Document is verified with a fixed caption instead of a default type.
            metadata.VerifyAccessorVariable(Document, "Документ");
            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override void Execute(CodeActivityContext context)
        {
            // The cast throws if the variable does not hold a blank selection accessor.
            var pieceSelection = (PieceSelectionAccessor) ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
            var document = ActivityDataHelper.GetObjectAccessorValue(context, Document, true);

            // The document must be convertible to ReferenceObject and then to
            // EngineeringDocumentObject; any other value makes a cast throw.
            pieceSelection.ParametersProvider.AttachDrawingToDocument((EngineeringDocumentObject) (ReferenceObject) document);
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Подключить чертёж выбора заготовки к документу";
    }
}
