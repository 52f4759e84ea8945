using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка срыва сроков по процедуре.
    /// </summary>
    public abstract class ProcedureException : Exception
    {
        /// <summary>
        /// Создает новую ссылку на ошибку срыва сроков по процедуре.
        /// </summary>
        /// <param name="process">Процесс.</param>
        public ProcedureException(ProcessReferenceObject process)
        {
            // A process is required. This constructor leaves State null and still sets the step
            // type to State.
            Process = process ?? throw new ArgumentNullException(nameof(process));
            StepType = ActiveActionReferenceObject.StepTypes.State;
        }

        /// <summary>
        /// Создает новую ссылку на ошибку срыва сроков по процедуре.
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="state">Процедура.</param>
        public ProcedureException(ProcessReferenceObject process, StateObject state)
        {
            // Both the process and the step are required; a null argument throws
            // ArgumentNullException.
            Process = process ?? throw new ArgumentNullException(nameof(process));
            State = state ?? throw new ArgumentNullException(nameof(state));
            StepType = ActiveActionReferenceObject.StepTypes.State;
        }

        /// <summary>
        /// Процесс.
        /// </summary>
        public ProcessReferenceObject Process { get; }

        /// <summary>
        /// Процедура.
        /// </summary>
        public ProcedureReferenceObject Procedure { get; }

        /// <summary>
        /// Процедура.
        /// </summary>
        public StateObject State { get; }

        /// <summary>
        /// Тип шага.
        /// </summary>
        public ActiveActionReferenceObject.StepTypes StepType { get; }
    }
}
