using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros.Flowchart.Activities;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
    /// <summary>
    /// Содержит стандартные переменные контекста, используемые для конструирования алгоритмов макросов.
    /// </summary>
    public static class ContextVariables
    {
        /// <summary>
        /// Filled lazily by Variables; stays null until the first read.
        /// </summary>
        private static ContextVariableInfo[] _variables;

        /// <summary>
        /// Поле для переменной "Текущий техпроцесс".
        /// </summary>
        public static readonly ContextVariableInfo CurrentTechnologicalProcess = new CurrentTechnologicalProcessContextVariableItemInfo();

        /// <summary>
        /// Поле для переменной "Текущая операция".
        /// </summary>
        public static readonly ContextVariableInfo CurrentTechnologicalOperation = new CurrentTechnologicalOperationContextVariableItemInfo();

        /// <summary>
        /// Поле для переменной "Текущий переход".
        /// </summary>
        public static readonly ContextVariableInfo CurrentTechnologicalStep = new CurrentTechnologicalStepContextVariableItemInfo();

        /// <summary>
        /// Поле для переменной "Текущий выбор заготовки".
        /// </summary>
        public static readonly ContextVariableInfo CurrentPieceSelection = new CurrentPieceSelectionContextVariableItemInfo();

        /// <summary>
        /// Возвращает коллекцию стандартных переменных контекста.
        /// </summary>
        public static ContextVariableInfo[] Variables => _variables ??= new[]
        {
            CurrentTechnologicalProcess,
            CurrentTechnologicalOperation,
            CurrentTechnologicalStep,
            CurrentPieceSelection,
        };
    }
}

namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
    /// <summary>
    /// Предоставляет переменную, указывающую на одну из переменных контекста технологии, предоставляющую параметризованные макросы.
    /// </summary>
    public abstract class TechnologicalContextVariableItemInfo : ContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TechnologicalContextVariableItemInfo"/> заданными типом аксессора и описанием переменной.
        /// </summary>
        /// <param name="displayName">Название переменной контекста для отображения пользователю.</param>
        /// <param name="variableName">Название переменной контекста для вычислений в алгоритмах макросов.</param>
        /// <param name="variableType">Тип аксессора, для отображения.</param>
        /// <param name="description">Описание переменной контекста технологии.</param>
        protected TechnologicalContextVariableItemInfo(string displayName, string variableName, TechnologicalDefaultSupportedType variableType, string description)
            : base(displayName, variableName, TechnologyAccessorManager.GetDefaultTypeClass(variableType), description, "Контекст технологии")
        {
            // Kept alongside the class type passed to the base constructor so callers can compare
            // by the enum without mapping the class back.
            TechnologicalDefaultType = variableType;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает <see cref="TechnologicalDefaultSupportedType"/>, представляющего контекст, в котором создана активность.
        /// </summary>
        public TechnologicalDefaultSupportedType TechnologicalDefaultType { get; }

        #endregion
    }

    #region CurrentTechnologicalProcess

    /// <summary>
    /// Предоставляет переменную с текущим  технологическим процессом, для которого выполняется макрос.
    /// </summary>
    internal sealed class CurrentTechnologicalProcessContextVariableItemInfo : TechnologicalContextVariableItemInfo
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentTechnologicalProcessContextVariableItemInfo"/>
        /// заданными типом аксессора и описанием переменной.
        /// </summary>
        public CurrentTechnologicalProcessContextVariableItemInfo()
            : base("Текущий техпроцесс", "CurrentTechnologicalProcess", TechnologicalDefaultSupportedType.TechnologicalProcess, "Возвращает технологический процесс, для которого выполняется макрос")
        {
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, связанной с текущим экземпляром переменной.
        /// </summary>
        /// <returns>Тип активности, связанной с текущим экземпляром переменной.</returns>
        public override Type ActivityType => typeof(CurrentTechnologicalProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>
        /// Значение связанное с текущим экземпляром контекстной переменной,
        /// полученное из связанного значения <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>
        /// путём конвертации результата к типу <see cref="Object"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">Невозможно создать значение переменной согласно типу объекта <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>.</exception>
        public override object GetValue(System.Activities.ActivityContext context)
        {
            // The double cast requires the accessor result to be an ObjectAccessor convertible to
            // ReferenceObject; any other result makes the cast throw, and a null result passes
            // through as null.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>Значение, связанное с текущим экземпляром контекстной переменной в указанном контексте.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        public override object GetAccessorValue(System.Activities.ActivityContext context)
        {
            // Goes through the context extension, which checks the context for null and gets the
            // provider from the activity context.
            return context.GetTechnologyMacroProvider().GetCurrentTechnologicalProcess();
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetValue(MacroContext context)
        {
            // Same double cast as the activity-context overload, so both entry points return the
            // same kind of object.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetAccessorValue(MacroContext context)
        {
            // A new provider is built on every call here, unlike the activity-context overload,
            // which gets it through GetProvider.
            return new TechnologyMacroProvider(context).GetCurrentTechnologicalProcess();
        }

        #endregion
    }

    #endregion

    #region CurrentTechnologicalOperation

    /// <summary>
    /// Предоставляет переменную с текущей технологической операцией, для которой выполняется макрос.
    /// </summary>
    internal sealed class CurrentTechnologicalOperationContextVariableItemInfo : TechnologicalContextVariableItemInfo
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentTechnologicalOperationContextVariableItemInfo"/>
        /// заданными типом аксессора и описанием переменной.
        /// </summary>
        public CurrentTechnologicalOperationContextVariableItemInfo()
            : base("Текущая операция", "CurrentTechnologicalOperation", TechnologicalDefaultSupportedType.TechnologicalOperation, "Возвращает технологическую операцию, для которой выполняется макрос")
        {
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, связанной с текущим экземпляром переменной.
        /// </summary>
        /// <returns>Тип активности, связанной с текущим экземпляром переменной.</returns>
        public override Type ActivityType => typeof(CurrentTechnologicalOperationActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>
        /// Значение связанное с текущим экземпляром контекстной переменной,
        /// полученное из связанного значения <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>
        /// путём конвертации результата к типу <see cref="Object"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">Невозможно создать значение переменной согласно типу объекта <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>.</exception>
        public override object GetValue(System.Activities.ActivityContext context)
        {
            // The accessor result must be an ObjectAccessor convertible to ReferenceObject,
            // otherwise the cast throws; null passes through as null.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>Значение, связанное с текущим экземпляром контекстной переменной в указанном контексте.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        public override object GetAccessorValue(System.Activities.ActivityContext context)
        {
            // The provider comes through the context extension, which rejects a null context.
            return context.GetTechnologyMacroProvider().GetCurrentTechnologicalOperation();
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetValue(MacroContext context)
        {
            // Same conversion as the activity-context overload so both paths yield a
            // ReferenceObject.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetAccessorValue(MacroContext context)
        {
            // A fresh provider is created per call on this path.
            return new TechnologyMacroProvider(context).GetCurrentTechnologicalOperation();
        }

        #endregion
    }

    #endregion

    #region CurrentTechnologicalStep

    /// <summary>
    /// Предоставляет переменную с текущим технологическим переходом, для которой выполняется макрос.
    /// </summary>
    internal sealed class CurrentTechnologicalStepContextVariableItemInfo : TechnologicalContextVariableItemInfo
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentTechnologicalStepContextVariableItemInfo"/>
        /// заданными типом аксессора и описанием переменной.
        /// </summary>
        public CurrentTechnologicalStepContextVariableItemInfo()
            : base("Текущий переход", "CurrentTechnologicalStep", TechnologicalDefaultSupportedType.TechnologicalStep, "Возвращает технологический переход, для которого выполняется макрос")
        {
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, связанной с текущим экземпляром переменной.
        /// </summary>
        /// <returns>Тип активности, связанной с текущим экземпляром переменной.</returns>
        public override Type ActivityType => typeof(CurrentTechnologicalStepActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>
        /// Значение связанное с текущим экземпляром контекстной переменной,
        /// полученное из связанного значения <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>
        /// путём конвертации результата к типу <see cref="Object"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">Невозможно создать значение переменной согласно типу объекта <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>.</exception>
        public override object GetValue(System.Activities.ActivityContext context)
        {
            // The accessor result must be an ObjectAccessor convertible to ReferenceObject,
            // otherwise the cast throws; null passes through.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>Значение, связанное с текущим экземпляром контекстной переменной в указанном контексте.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        public override object GetAccessorValue(System.Activities.ActivityContext context)
        {
            // The provider comes through the context extension, which rejects a null context.
            return context.GetTechnologyMacroProvider().GetCurrentTechnologicalStep();
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetValue(MacroContext context)
        {
            // Same conversion as the activity-context overload.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetAccessorValue(MacroContext context)
        {
            // A fresh provider is created per call on this path.
            return new TechnologyMacroProvider(context).GetCurrentTechnologicalStep();
        }

        #endregion
    }

    #endregion

    #region CurrentPieceSelection

    /// <summary>
    /// Предоставляет переменную с текущим выбором заготовки технологического процесса, для которого выполняется макрос.
    /// </summary>
    internal sealed class CurrentPieceSelectionContextVariableItemInfo : TechnologicalContextVariableItemInfo
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentPieceSelectionContextVariableItemInfo"/>
        /// заданными типом аксессора и описанием переменной.
        /// </summary>
        public CurrentPieceSelectionContextVariableItemInfo()
            : base("Текущий выбор заготовки", "CurrentPieceSelection", TechnologicalDefaultSupportedType.PieceSelection, "Возвращает объект выбора заготовки, для которого выполняется макрос")
        {
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, связанной с текущим экземпляром переменной.
        /// </summary>
        /// <returns>Тип активности, связанной с текущим экземпляром переменной.</returns>
        public override Type ActivityType => typeof(CurrentPieceSelectionActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>
        /// Значение связанное с текущим экземпляром контекстной переменной,
        /// полученное из связанного значения <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>
        /// путём конвертации результата к типу <see cref="Object"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">Невозможно создать значение переменной согласно типу объекта <see cref="GetAccessorValue(System.Activities.ActivityContext)"/>.</exception>
        public override object GetValue(System.Activities.ActivityContext context)
        {
            // The accessor result must be an ObjectAccessor convertible to ReferenceObject,
            // otherwise the cast throws; null passes through.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <summary>
        /// Возвращает значение связанной с данной переменной активности.
        /// </summary>
        /// <param name="context">Контекст выполнения автомата состояний.</param>
        /// <returns>Значение, связанное с текущим экземпляром контекстной переменной в указанном контексте.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> — <see langword="null"/>.</exception>
        public override object GetAccessorValue(System.Activities.ActivityContext context)
        {
            // The provider comes through the context extension, which rejects a null context.
            return context.GetTechnologyMacroProvider().GetCurrentPieceSelection();
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetValue(MacroContext context)
        {
            // Same conversion as the activity-context overload.
            return (ReferenceObject) (ObjectAccessor) GetAccessorValue(context);
        }

        /// <inheritdoc />
        /// <param name="context">Контекст.</param>
        public override object GetAccessorValue(MacroContext context)
        {
            // A fresh provider is created per call on this path.
            return new TechnologyMacroProvider(context).GetCurrentPieceSelection();
        }

        #endregion
    }

    #endregion
}
