using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод работы со свойствами выбора заготовки в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class PieceSelectionPropertyActivity : TechnologicalObjectPropertyActivityBase, IIndexNameActivity
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PieceSelectionPropertyActivity"/>.
        /// </summary>
        public PieceSelectionPropertyActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Аргументы инструкции

        /// <summary>
        /// Получает или задаёт имя индекса.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(default(string))]
        public InArgument<string> IndexName { get; set; }

        #endregion

        #region Свойства

        /// <summary>
        /// Получает тип аксессора объекта по умолчанию, для которого задаётся этот параметр.
        /// </summary>
        protected override TechnologicalDefaultSupportedType ObjectDefaultType => TechnologicalDefaultSupportedType.PieceSelection;

        #endregion

        #region Методы

        /// <summary>
        /// Выполняет операцию получения свойства выбора заготовки.
        /// </summary>
        /// <inheritdoc />
        protected override object Execute(NativeActivityContext context, ObjectAccessor referenceObject, string actionString, string linkName)
        {
            // The index name may be null; it is passed to the property manager as is.
            var index = IndexName.Get(context);
            // The cast throws if the object is not a blank selection accessor. A false result
            // throws ArgumentNullException naming actionString, so an unknown property fails the
            // macro.
            if (!PieceSelectionPropertyManager.GetPropertyValue(actionString, (PieceSelectionAccessor) referenceObject, out var value, linkName, index))
                throw new ArgumentNullException(nameof(actionString));
            return value;
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Получить свойство выбора заготовки";
    }
}
