using System;
using System.Linq;
using SelroLia.Model.Technology.References;
using SelroLia.Technology.References;

using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс аксессора к параметрам размера, значение каждого параметра передается в качестве параметра конструктора.
    /// </summary>
    [Obsolete]
    public class CADDimAccessor : CADValuesAccessorBase
    {
        /// <summary>
        /// Создает новый экземпляр класса, в качестве источника данных выступает переданный технологический переход.
        /// </summary>
        /// <param name="step">Объект технологического перехода.</param>
        internal CADDimAccessor(TechnologicalStep step)
            : base(step.MasterTechnologyProcess.SketchValuesReceiver,
                  step.MasterTechnologyOperation.SketchValuesReceiver,
                  step.SketchValuesReceiver,
                  null,
                  step.Reference.ParameterGroup.Connection)
        {
        }

        /// <summary>
        /// Создает новый экземпляр класса, в качестве источника данных выступает переданный технологический процесс.
        /// </summary>
        /// <param name="process">Объект технологического процесса.</param>
        internal CADDimAccessor(TechnologicalProcess process)
            : base(process.SketchValuesReceiver,
                  null,
                  null,
                  null,
                  process.Reference.Connection)
        {
        }

        /// <summary>
        /// Доступ по имени параметра к объекту-чертежу.
        /// </summary>
        /// <param name="name">Имя параметра, по которому необходимо получить объект чертежа.</param>
        [Obsolete]
        public CADDimParameterAccessor this[string name] => this[name, "ЭскизПр"];

        /// <summary>
        /// Доступ по имени параметра к объекту-чертежу.
        /// </summary>
        /// <param name="name">Имя параметра чертежа.</param>
        /// <param name="source">Источник получения чертежа.</param>
        /// <returns>Аксессор к чертежу.</returns>
        public CADDimParameterAccessor this[string name, string source]
        {
            get
            {
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(source))
                {
                    return null;
                }

                CADValuesReceiver targetReceiver = null;
                // Checks run in order on substrings: a source naming the process sketch wins over
                // operation and step. An unmatched source gives a null receiver and so a null
                // result.
                if (source.Contains(Texts.SketchOfTechProcess))
                {
                    targetReceiver = TechnologyProcessSketchValuesReceiver;
                }
                else if (source.Contains(Texts.SketchOfOperation))
                {
                    targetReceiver = OperationSketchValuesReceiver;
                }
                else if (source.Contains(Texts.TechnologicalStep))
                {
                    targetReceiver = StepSketchValuesReceiver;
                }

                // Returns null when the receiver is missing or has no dimension with this name.
                SelroLia.DOCs.Model.FilePreview.CADInteraction.CADDim cadDim = targetReceiver?.GetCADDimension(name);
                if (cadDim == null)
                {
                    return null;
                }

                return new CADDimParameterAccessor(cadDim);
            }
        }
    }
}
