using System;
using System.Activities;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод установки свойства выбора заготовки в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class AssignPieceSelectionPropertyActivity : AssignTechnologicalObjectPropertyActivityBase
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AssignPieceSelectionPropertyActivity"/>.
        /// </summary>
        public AssignPieceSelectionPropertyActivity()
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
        /// Выполняет операцию присваивания свойства выбора заготовки.
        /// </summary>
        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context, ObjectAccessor[] objects, string actionString, object value)
        {
            // Objects that are not PieceSelectionAccessor are silently skipped by OfType. When the
            // property manager reports failure, this throws ArgumentNullException naming
            // actionString, so the failure is reported against the property name.
            if (!PieceSelectionPropertyManager.SetPropertyValue(actionString, objects.OfType<PieceSelectionAccessor>(), value))
                throw new ArgumentNullException(nameof(actionString));
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Установить свойство выбора заготовки";
    }
}
