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
    /// Представляет метод установки свойства режима работы и необходимых нормативов времени в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class AssignProcessingModePropertyActivity : AssignTechnologicalObjectPropertyActivityBase
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AssignProcessingModePropertyActivity"/>.
        /// </summary>
        public AssignProcessingModePropertyActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Получает тип аксессора объекта по умолчанию, для которого задаётся этот параметр.
        /// </summary>
        protected override TechnologicalDefaultSupportedType ObjectDefaultType => TechnologicalDefaultSupportedType.ProcessingMode;

        #endregion

        #region Методы

        /// <summary>
        /// Выполняет операцию присваивания режиму работы и норматива времени.
        /// </summary>
        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context, ObjectAccessor[] objects, string actionString, object value)
        {
            // Objects that are not ProcessingModeAccessor are silently skipped by OfType. A false
            // result throws ArgumentNullException naming actionString.
            if (!ProcessingModePropertyManager.SetPropertyValue(actionString, objects.OfType<ProcessingModeAccessor>(), value))
                throw new ArgumentNullException(nameof(actionString));
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Установить свойство режима";
    }
}
