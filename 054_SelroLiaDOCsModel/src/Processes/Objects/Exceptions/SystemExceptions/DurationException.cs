/*
 * Exception describing a missed deadline for a process or one of its states, carrying the end time
 * that was exceeded. Its message is built on each read from the step type, the process, the state
 * and the end time. It exposes that end time as a DurationExceptionData object through
 * ISupportExtendedData. The protected constructor without a state is the one
 * GlobalDurationException uses for whole-process deadlines.
 */
using System;

using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.Constants;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Resources.Strings;


namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка срыва сроков.
    /// </summary>
    public class DurationException : ProcedureException, ISupportExtendedData, ISupportInfoException
    {
        /// <summary>
        /// Создает новую ссылку на ошибку срыва сроков.
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="endTime">Дата, завершения.</param>
        protected DurationException(ProcessReferenceObject process, DateTime endTime) : base(process)
        {
            // Only the end time is stored here; the process check and the step type come from the
            // base constructor.
            EndTime = endTime;
        }

        /// <summary>
        /// Создает новую ссылку на ошибку срыва сроков.
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="state">Процедура.</param>
        /// <param name="endTime">Дата, завершения.</param>
        public DurationException(ProcessReferenceObject process, StateObject state, DateTime endTime) : base(process, state)
        {
            // The base constructor rejects a null process or state before this assignment runs.
            EndTime = endTime;
        }

        /// <summary>
        /// Дата завершения действия.
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <inheritdoc />
        public override string Message
        {
            get
            {
                // An unset (default) EndTime is replaced by the current local time for the message
                // only; the property keeps its value.
                var endTime = EndTime == default ? DateTime.Now : EndTime;

                // The format is chosen by StepType: State uses the process and the state,
                // Procedure uses only the process, and any other type gives an empty message.
                return StepType switch
                {
                    ActiveActionReferenceObject.StepTypes.State => String.Format(Texts.Exceptions_StateDurationException_Message_Format, Process, State, endTime),
                    ActiveActionReferenceObject.StepTypes.Procedure => String.Format(Texts.Exceptions_ProcedureDurationException_Message_Format, Process, endTime),
                    _ => String.Empty
                };
            }
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through ISupportExtendedData; each call
        /// returns a new data object holding the current EndTime.
        /// </summary>
        object ISupportExtendedData.GetExtendedData()
        {
            return
                new DurationExceptionData
                {
                    EndTime = EndTime
                };
        }
    }
}
