using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Предоставляет метод создания параметра заготовки технологического процесса в выборе заготовки в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class CreatePieceParameterInPieceSelectionActivity : CreateChildrenObjectInTechnologicalObjectActivityBase
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CreatePieceParameterInPieceSelectionActivity"/>.
        /// </summary>
        public CreatePieceParameterInPieceSelectionActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Получает тип аксессора объекта по умолчанию, для которого задаётся этот параметр.
        /// </summary>
        protected override TechnologicalDefaultSupportedType ObjectDefaultType => TechnologicalDefaultSupportedType.PieceSelection;

        #endregion

        #region Методы

        /// <summary>
        /// Выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <returns>Созданный параметр.</returns>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override object Execute(CodeActivityContext context)
        {
            // The cast throws if the variable does not hold a blank selection accessor.
            var pieceSelection = (PieceSelectionAccessor) ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
            // The prototype is read with false, unlike Object, which is read with true.
            var prototype = ActivityDataHelper.GetObjectAccessorValue(context, PrototypeObject, false);
            // Unlike the technological-parameter activity, this creates a blank parameter.
            return pieceSelection.CreatePieceParameter(prototype);
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Создать параметр заготовки в выборе заготовки";
    }
}
