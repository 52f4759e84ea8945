using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.Computations;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод выполнения расчёта в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class RunComputationActivity : SequenceResultActivityBase, IReferenceObjectActivity
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RunComputationActivity"/>.
        /// </summary>
        public RunComputationActivity()
        {
            DisplayName = Name;
            // Registers the constraint that ties this activity to a selected reference object,
            // which supplies ReferenceObject through the designer rather than the property grid.
            Constraints.AddReferenceObject(this);
        }

        #endregion

        #region Аргументы инструкции

        /// <summary>
        /// Получает или задаёт идентификатор расчёта, который необходимо выполнить.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(default(string))]
        public InArgument<string> ReferenceObject { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Выполняет алгоритм состояния .
        /// </summary>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override void ExecuteActivity(NativeActivityContext context)
        {
            var computationCaption = ReferenceObject.Get(context);
            // The cast assumes ActivitiesResult is a List of object; any other runtime type makes
            // this throw. The child results are passed to the computation in their list order as
            // its inputs.
            new ComputationRunner(context.GetMacroContext()).RunComputation(computationCaption, ((List<object>) ActivitiesResult).ToArray());
        }
        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Выполнить расчёт";
    }
}
